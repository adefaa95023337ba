<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_getFormList_Manage" %>
