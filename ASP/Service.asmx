<%@ WebService Language="C#" Class="Allabex.DwhCore.Services.Service" %>
