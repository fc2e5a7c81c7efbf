<%@ Language=VBScript %>
<%
Dim fso, dict, ad, counters, key, folder, names()
ReDim names(1)
names(0) = "first"
ReDim Preserve names(2)
Set fso = Server.CreateObject("Scripting.FileSystemObject")
Set folder = fso.GetFolder(Server.MapPath("."))
Set dict = Server.CreateObject("Scripting.Dictionary")
dict.Add "folder", folder.Name
dict.Add "exists", fso.FileExists(Server.MapPath("adrot.txt"))
For Each key In dict.Keys
  Response.Write key & "=" & dict.Item(key) & "<br>"
Next
Set ad = Server.CreateObject("MSWC.AdRotator")
ad.Border = 0
Response.Write ad.GetAdvertisement("adrot.txt")
Set counters = Server.CreateObject("MSWC.Counters")
Response.Write "Hits: " & counters.Increment("hits")
Response.Write CDate("2020-01-02")
Response.Write Shout("done")
%>
<OBJECT RUNAT=Server ID=shared PROGID="Scripting.Dictionary"></OBJECT><p>after the object</p>
<SCRIPT LANGUAGE=VBScript RUNAT=Server SRC="shout.vbs"></SCRIPT>
