<%@ Page Language="C#" Inherits="VisualInsight.ServicePage" %>
