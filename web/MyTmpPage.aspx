<%@ Page Language="C#" Inherits="MyTmpPage" %>
