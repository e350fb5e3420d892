<%@ Page Language="C#" Inherits="public_DataCollection" %>
