<%@ Application Inherits="OAuthClient.Global" %>
