<%@ Application Inherits="WebAppAdlibData.Global" Language="C#" %>
