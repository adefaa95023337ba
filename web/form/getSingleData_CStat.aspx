<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_getSingleData_CStat" %>
