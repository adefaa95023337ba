<%@ Page Language="C#" AutoEventWireup="true" Inherits="setup_saveSetup" %>
