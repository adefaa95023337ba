<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_Main" %>
<html><head><title>Surveys</title><script type="text/javascript"><%=sClientJs%></script></head>
<body><img id="LogoImg" runat="server" alt="" /><div id="Soft" runat="server"></div></body></html>
