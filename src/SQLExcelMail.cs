using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Mail;
using System.Data.SqlClient;
using System.Threading ;
using OWC;

namespace Elrolio.SQLExcelMail
{
	[WebService(Namespace="http://www.elrolio.example/webservices/SQLExcelMail")]
	public class SQLExcelMail : System.Web.Services.WebService
	{
		public SQLExcelMail()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private IContainer components = null;
				
		private void InitializeComponent()
		{
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion

		[WebMethod]
		public void SendQueryResultsAsSpreadSheet(string ConnectString, string SQLQuery, string EmailAddress)
		{
			ExcelQueryProcessor excelProcessor= new ExcelQueryProcessor(ConnectString, SQLQuery, EmailAddress) ;
			// This returns before the query runs, so the caller never sees results or errors. Both
			// arrive only by email.
			ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessRequest), excelProcessor);
		}

		/// <summary>
		/// This runs on a thread-pool thread, after the web request has completed.
		/// </summary>
		private void ProcessRequest(Object stateInfo)
		{
			ExcelQueryProcessor excelProcessor= (ExcelQueryProcessor) stateInfo ;
			excelProcessor.GenerateExcelSheet() ;
		}
	} // End of Class.
} // End of Namespace.
