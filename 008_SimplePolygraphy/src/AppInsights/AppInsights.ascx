<%@ Control Language="C#" Inherits="SimplePolygraphy.AppInsights.AppInsights" %>
