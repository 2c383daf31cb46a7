<%@ WebHandler Language="C#" Class="Json" %>
