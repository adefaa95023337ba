<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_getstat_CStat" %>
