<%@ Page Language="C#" AutoEventWireup="true" Inherits="ASP.Form_delForm" %>
