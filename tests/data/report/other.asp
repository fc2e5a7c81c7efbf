<% Response.Write Now() %>
