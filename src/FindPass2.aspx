<%@ Page Language="C#" Inherits="VipUser_FindPass2" %>
