<%@ Language=VBScript %>
<!-- #include file="inc/header.inc" -->
<%
Class Person
  Private m_name
  Public Tags(2)
  Private Sub Class_Initialize()
    Session("people") = Session("people") + 1
  End Sub
  Public Property Get Name()
    Name = m_name
  End Property
  Public Property Let Name(value)
    m_name = value
  End Property
  Public Function Greeting()
    Greeting = "Hello, " & m_name
  End Function
End Class
' a rule between the sections
Sub Separator
  p.Tags(1) = "rule"
  Response.Write "<hr title=" & p.Tags(1) & ">"
End Sub
Dim p
Set p = New Person
p.Name = "Ann"
Response.Write PageTitle(p.Name) & ": " & p.Greeting()
Call Separator
%>
<!-- #include virtual="/inc/footer.inc" -->
