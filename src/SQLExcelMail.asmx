<%@ WebService Language="C#" Class="Elrolio.SQLExcelMail.SQLExcelMail" %>
