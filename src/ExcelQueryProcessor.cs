/*
 * Runs a SQL query and emails its result as a spreadsheet file. GenerateExcelSheet checks the
 * address, opens the connection through GetSqlConnection, writes the column names into row 1 and
 * each data row below it, then exports the sheet under a new GUID name in the configured
 * directory. It mails that file through SpreadSheetMailer and then deletes it. Any exception along
 * the way is mailed to the same address instead, and an address that fails ValidEmail gets
 * nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Text.RegularExpressions;
using OWC;

namespace Elrolio.SQLExcelMail
{
	/// <summary>
	/// Summary description for ExcelQueryProcessor.
	/// </summary>
	public class ExcelQueryProcessor
	{
		private string connectString ;
		private string sqlQuery ;
		private string emailAddress ;

		public ExcelQueryProcessor(string ConnectString, string SQLQuery, string EmailAddress)
		{
			connectString= ConnectString ;
			sqlQuery= SQLQuery ;
			emailAddress= EmailAddress ;
		}

		public void GenerateExcelSheet()
		{
			// An address that fails the pattern ends the call silently, since even error reports
			// go to this address.
			if (ValidEmail(emailAddress))
			{
				try
				{
					using(SqlConnection sqlConn= GetSqlConnection(connectString))
					{
						SqlCommand sqlComm= new SqlCommand(sqlQuery,sqlConn) ;
                        // CloseConnection ties the connection's closing to the reader, and the
                        // using block still disposes the connection when it ends.
                        SqlDataReader dr= sqlComm.ExecuteReader(CommandBehavior.CloseConnection) ;
						
						Spreadsheet spreadSheet= new SpreadsheetClass() ;

						int N= 0 ;
						// Spreadsheet cells are 1-based, so the header goes in row 1 and the first
						// data row in row 2, with reader column c placed in cell column c+1.
						N= N+1 ;
						// Fill the Sheet with Column Names.
						for(int c=0;c<dr.FieldCount;c++)
						{
							spreadSheet.Cells[N,c+1]= dr.GetName(c) ;
						}

						while(dr.Read())
						{
							N= N+1 ;
							for(int c=0;c<dr.FieldCount;c++)
							{
								// Line breaks are stripped so each value stays on one line in its
								// cell; a value "a\r\nb" becomes "ab".
								spreadSheet.Cells[N,c+1]= dr.GetValue(c).ToString().Replace("\r","").Replace("\n","") ;
							}
						}
						
						string dest= ConfigurationSettings.AppSettings["SpreadSheetDirectory"] ;
						// This adds a trailing backslash so the file name joins as a path;
						// "C:\out" becomes "C:\out\".
						if ( dest.Substring(dest.Length - 1) != "\\" ) 
						{
							dest= dest + "\\" ;
						} 

						string exportFile= dest + System.Guid.NewGuid().ToString() + ".XLS"  ;
						spreadSheet.ActiveSheet.Export(exportFile,SheetExportActionEnum.ssExportActionNone) ;
						spreadSheet= null ;

						// Emailing Results back.
						string MailBody= DateTime.Now.ToString() + " - Your query was :<hr>" + sqlQuery ;

						// Create a new mail object, set the properties and send
						// the email with the report object generated previously
						SpreadSheetMailer mailer= new SpreadSheetMailer(emailAddress,MailBody,exportFile) ;
						// The finally deletes the export whether or not the send succeeds.
						try
						{
							mailer.SendEMail() ;
						}
						finally
						{
							// Safety Cleanup - Delete file as soon as possible.
							System.IO.File.Delete(exportFile) ;
						}
					}
				}
				catch(Exception Ex)
				{
					string MailBody= Ex.Message + Ex.StackTrace + DateTime.Now.ToString() ;
					SpreadSheetMailer mailer= new SpreadSheetMailer(emailAddress,MailBody,"") ;
					// A failure to send the error report is swallowed, as there is no other place
					// to report it.
					try
					{
						mailer.SendEMail() ;
					}
					catch(Exception)
					{
					}
				}
			}
		}


		private bool ValidEmail(string EmailAddress)
		{
			Regex Emailexp= new Regex(@"^[\w-]+(?:\.[\w-]+)*@(?:[\w-]+\.)+[a-zA-Z]{2,7}$") ;
			Match Emailmatch= Emailexp.Match(EmailAddress ?? "") ;

			if (Emailmatch.Success)
			{
				return true ;
			}
			return false ;
		}

		private SqlConnection GetSqlConnection(string ConnectString)
		{
			SqlConnection conn= new SqlConnection(ConnectString) ;
			try
			{
				// Only timeouts from 1 to 60 seconds are accepted, and both 0 (wait without limit)
				// and anything over 60 are refused.
				if (conn.ConnectionTimeout!=0 && conn.ConnectionTimeout<=60)
				{
					conn.Open() ;
					return conn ;
				}
				throw new Exception("Invalid Connection Time Out Value Specified") ;
			}
			catch (Exception ex)
			{
				throw ex ;
			}
		}
	}
}
