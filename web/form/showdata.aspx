<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_showdata" %>
