<%@ Page Language="C#" %>
<%@ Register TagPrefix="ca" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<%-- Example for part 013: a scheduler with a week view from 8:00 to 18:00 in half-hour rows. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Week.Scheduler = Scheduler1;
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>Scheduler</title>
    <style>
        body { font-family: sans-serif; }
        .grid { border-collapse: collapse; }
        .colhead { background: #dde4ee; font-weight: normal; border: 1px solid #aab; }
        .todayhead { background: #f6d77a; }
        .rowhead { background: #eef1f6; text-align: right; font-weight: normal; padding-right: 6px; border: 1px solid #ccd; }
        .slot { border: 1px solid #dde; }
        .today { background: #fff8e0; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <ca:Scheduler ID="Scheduler1" runat="server" />
        <ca:SchedulerGridView ID="Week" runat="server"
            StartTime="08:00:00" EndTime="18:00:00" RowTime="00:30:00"
            GridCssClass="grid" ColumnHeaderCellCssClass="colhead" TodayColumnHeaderCellCssClass="todayhead"
            RowHeaderCellCssClass="rowhead" ColumnCssClass="slot" TodayColumnCssClass="today"
            ColumnWidth="110px" RowHeight="22px" RowHeaderWidth="80px" ColumnHeaderHeight="28px"
            ColumnHeaderDateFormat="ddd M/d" RowHeaderTimeFormat="h:mm tt" />
    </form>
</body>
</html>
