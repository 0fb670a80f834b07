<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebForm2.aspx.cs" Inherits="SaveImage.WebForm2" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Save Image</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager runat="server" />
        <asp:Image ID="Image1" runat="server" /><br />
        <asp:FileUpload ID="FileUpload1" runat="server" />
        <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" /><br />
        <asp:Label ID="Label1" runat="server" />
    </form>
</body>
</html>
