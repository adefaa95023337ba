<%@ Page Language="C#" AutoEventWireup="true" Inherits="User_logout" %>
