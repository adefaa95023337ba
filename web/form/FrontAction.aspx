<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_FrontAction" %>
<html><head><script type="text/javascript">var sURL="<%=System.Web.HttpUtility.JavaScriptStringEncode(sURL)%>";<%=sClientJs%></script></head><body></body></html>
