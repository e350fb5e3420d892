// The controls of Default.aspx that _Default uses.

public partial class _Default
{
    protected global::System.Web.UI.WebControls.Label lblSystemName;
    protected global::System.Web.UI.WebControls.Label lblShowMessage;
    protected global::System.Web.UI.WebControls.Label lblMessage;
    protected global::System.Web.UI.WebControls.GridView grdRecord;
    protected global::System.Web.UI.WebControls.DropDownList ddlChannelNumber;
    protected global::System.Web.UI.WebControls.TextBox txtChannel;
    protected global::System.Web.UI.WebControls.TextBox txtExt;
    protected global::System.Web.UI.WebControls.TextBox txtDialNumber;
    protected global::System.Web.UI.WebControls.TextBox txtUserName;
    protected global::System.Web.UI.WebControls.TextBox txtDepartment;
    protected global::System.Web.UI.WebControls.TextBox txtNote;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordStartYear;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordStartMonth;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordStartDay;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordStartHour;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordStartMin;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordStartSec;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordEndYear;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordEndMonth;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordEndDay;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordEndHour;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordEndMin;
    protected global::System.Web.UI.WebControls.DropDownList ddlRecordEndSec;
    protected global::System.Web.UI.WebControls.DropDownList ddlCompare;
    protected global::System.Web.UI.WebControls.DropDownList ddlDurationHour;
    protected global::System.Web.UI.WebControls.DropDownList ddlDurationMin;
    protected global::System.Web.UI.WebControls.DropDownList ddlDurationSec;
    protected global::System.Web.UI.WebControls.CheckBox chkCallIn;
    protected global::System.Web.UI.WebControls.CheckBox chkCallOut;
    protected global::System.Web.UI.WebControls.CheckBox chkNoAnswer;
    protected global::System.Web.UI.WebControls.CheckBox chkOutNoAnswer;
    protected global::System.Web.UI.WebControls.CheckBox chkAudio;
    protected global::System.Web.UI.WebControls.CheckBox chkImportRecord;
    protected global::System.Web.UI.WebControls.CheckBox chkNormalRecord;
    protected global::System.Web.UI.WebControls.Button btnOperationLog;
}
