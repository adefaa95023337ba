<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_getMyAccount" %>
<%=sClientJs%>