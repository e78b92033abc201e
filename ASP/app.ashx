<%@ WebHandler Language="C#" Class="Fest.Asp.AppService" %>
