<%@ Application Inherits="SimplePolygraphy.Global" Language="C#" %>
