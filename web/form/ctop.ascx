<%@ Control Language="C#" AutoEventWireup="true" Inherits="Form_CTop" %><%=PageJs%>
