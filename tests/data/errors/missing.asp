<% Response.Write "x" %>
<!-- #include file="nothere.inc" -->
