<%@ Control Language="C#" AutoEventWireup="true" Inherits="Form_StatHead" %><%=PageJs%>
