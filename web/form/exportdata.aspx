<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_exportdata" %>
