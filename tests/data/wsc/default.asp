<% Response.Write "calc" %>
