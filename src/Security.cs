/*
 * Checks a user name and password against the SysAccount table of an Access database file and
 * turns the matching row into a UserSecurityInfo permission record. GetUserSecurity finds the file
 * path once through CheckSecurityPath, then converts the list, flag, usage-period and query-range
 * columns into joined strings, flags and dates. ChangePassword first verifies the old password
 * through GetUserSecurity, which also sets the cached path that the update uses. UserLogOut clears
 * the web session and the forms-authentication ticket, then redirects to the login page.
 */
using System;
using System.Collections;
using System.Data;


[Serializable]
public class Security
{
	/// <summary>
	/// The record describes one user's rights and is meaningful only when OK is true. It should be
	/// built with the int constructor, because a default struct leaves the strings null and the
	/// dates at DateTime.MinValue.
	/// </summary>
	[Serializable]
	public struct UserSecurityInfo
	{
		public bool OK;						//若为真，则下面所有项目可用，否则全为空或0 
		public string UserName;				//用户名称 
		public string UserChannels;			//用户可用通道 
		public string UserExts;				//用户可用分机 
		public string UserDepartment;		//用户可用部门 
		public bool NoExpired;				//用户使用无限期 
		public DateTime StartUseDate;		//用户使用的起始日期 
		public DateTime EndUseDate;			//用户使用的结束日期 
		public DateTime UserDataStartDate;		//用户可以查询的起始日期 
		public DateTime UserDataEndDate;		//用户可以查询的结束日期 
		public string UserTelNumber;		//用户可以查询的用户ID或称号码 
		public string UpdateRemark;			//用户是否可以修改备注，"Y"或"N" 
		public bool NoDateLimit;			//用户可以查询的日期无限期，此时上面两项忽略 
		public string WebAdmin;				//是否为网管员权限，"Y"或"N" 
		public string QueryUsername;        //是否可以查询用户或班组,多个用ID;隔开,Power=0时有效 
		public string AllowPickupRecordFile; //是否具有录音直接下载权限，"Y"或"N" 
		public bool bAllowCallin; //是否具有来电记录查询权限 
		public bool bAllowCallout; //是否具有去电记录查询权限 
		/// <summary>
		/// Copied from the RecordInDays column and defaults to 0.
		/// </summary>
		public int lRcdInDays;
		/// <summary>
		/// 为系统用到的类提供的方法
		/// </summary>
		/// <param name="x"></param>
		public UserSecurityInfo(int x)
		{
			OK = false;
			UserName = "";
			UserChannels = "";
			UserExts = "";
			UserDepartment = "";
			NoExpired = false;
			StartUseDate = new DateTime(3000, 12, 12, 23, 59, 59); 
			EndUseDate = new DateTime(3000, 12, 12, 23, 59, 59);
			UserDataStartDate = new DateTime(3000, 12, 12, 23, 59, 59); ;
			UserDataEndDate = new DateTime(3000, 12, 12, 23, 59, 59);
			UserTelNumber = "";
			UpdateRemark = "";
			NoDateLimit = true;
			WebAdmin = "";
			QueryUsername = "";
			AllowPickupRecordFile = "N";
			bAllowCallin = false;
			bAllowCallout = false;
			lRcdInDays = 0;
		}	
	};

	/// <summary>
	/// Holds the resolved file path, empty until CheckSecurityPath first runs. It is shared with
	/// ChangePassword, which relies on an earlier GetUserSecurity call having set it.
	/// </summary>
	private static string sSecurityPath = "";
	private const string PATH_SECURITY = "/mdr/SecurityV1.mdb";

	/// <summary>
	/// The path is resolved only once, but the file's existence is checked on every call, so a
	/// missing file makes every lookup return OK false.
	/// </summary>
	private static bool CheckSecurityPath()
	{
		if (sSecurityPath == "") {
			sSecurityPath = MyServer.GetPath(PATH_SECURITY);
		}
		return System.IO.File.Exists(sSecurityPath);
	}

	public static UserSecurityInfo GetUserSecurity(string username, string password)
	{
		UserSecurityInfo USInfo = new UserSecurityInfo(1);
		string sUsername = username.Trim();
		if (sUsername != "" && CheckSecurityPath()) {
			try {
				// Single quotes in the user name and password are doubled so each stays inside its
				// string literal; a null password is treated as empty.
				String sql = "select * from SysAccount where [Username] = '" + sUsername.Replace("'", "''") + "' and [Password] = '" + (password ?? "").Replace("'", "''") + "'";
				DataView objDataView = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(sSecurityPath, ""), sql);

                // Only exactly one matching row counts as a login; zero rows, several rows or a
                // null view all leave OK false.
                if (objDataView != null && objDataView.Count == 1)
                {	//找到有效的用户记录 
					USInfo.OK = true;
					USInfo.UserName = sUsername;

					// In the flag columns below, any value other than "N" in any case, including
					// an empty column, grants the right; UpdateRemark and WebAdmin follow the same
					// rule.
					ArrayList arrList = new ArrayList();
                    //来电和去电记录查询权限
				    USInfo.bAllowCallin = MyUtil.NoNullString(objDataView.Table.Rows[0]["QueryCallIn"]).ToUpper().Equals("N") ? false : true;
				    USInfo.bAllowCallout = MyUtil.NoNullString(objDataView.Table.Rows[0]["QueryCallOut"]).ToUpper().Equals("N") ? false : true;
					//可用通道 
					arrList = MyString.SplitNumberCondition(MyUtil.NoNullString(objDataView.Table.Rows[0]["S1"]));
					// Each item from MyString.SplitNumberCondition passes through
					// MyString.FillString and is appended with a trailing comma, and the last
					// comma is then cut with MyString.Left. The result is a comma-separated list,
					// or "" when there are no items. Extensions, departments, query user names and
					// phone numbers use the same build-then-trim pattern.
					for (int i = 0; i < arrList.Count; i++) {
						USInfo.UserChannels += MyString.FillString(arrList[i].ToString(), -1, 2, "0") + ",";
					}
					if (USInfo.UserChannels != "") {
						USInfo.UserChannels = MyString.Left(USInfo.UserChannels, USInfo.UserChannels.Length - 1);
					}					
					//可用分机 
					arrList = MyString.SplitNumberCondition(MyUtil.NoNullString(objDataView.Table.Rows[0]["QueryExt"]));
					for (int i = 0; i < arrList.Count; i++) {
						USInfo.UserExts += MyString.FillString(arrList[i].ToString(), -1, 2, "0") + ",";
					}
					if (USInfo.UserExts != "") {
						USInfo.UserExts = MyString.Left(USInfo.UserExts, USInfo.UserExts.Length - 1);
					}					
					//可用部门 
					arrList = MyString.SplitStringCondition(MyUtil.NoNullString(objDataView.Table.Rows[0]["QueryDept"]));
					for (int i = 0; i < arrList.Count; i++) {
						USInfo.UserDepartment += arrList[i].ToString() + ",";
					}
					if (USInfo.UserDepartment != "") {
						USInfo.UserDepartment = MyString.Left(USInfo.UserDepartment, USInfo.UserDepartment.Length - 1);
					}					
					//是否具有录音直接下载的权限 
					USInfo.AllowPickupRecordFile = MyUtil.NoNullString(objDataView.Table.Rows[0]["PickupRecordFile"]).ToUpper();
					// Unlike the other flags, download is granted only by "Y" in any case;
					// anything else, an empty column included, becomes "N".
					if (USInfo.AllowPickupRecordFile != "Y")
					{
						USInfo.AllowPickupRecordFile = "N";
					}
					//可以查询的用户或班组
					arrList = MyString.SplitStringCondition(MyUtil.NoNullString(objDataView.Table.Rows[0]["QueryUsername"]));
					for (int i = 0; i < arrList.Count; i++) {
						USInfo.QueryUsername += arrList[i].ToString() + ",";
					}
					if (USInfo.QueryUsername != "") {
						USInfo.QueryUsername = MyString.Left(USInfo.QueryUsername, USInfo.QueryUsername.Length - 1);
					}
					
                    //可用使用期限 
                    string date1 = MyUtil.NoNullString(objDataView.Table.Rows[0]["date1"]).Trim();

                    // Column date1 is the start of the usage period, and t1 is either an end date
                    // or a number of days. NoExpired becomes true only when date1 is empty or not
                    // a date, and the usage dates then keep their constructor values.
                    if (date1 != "" && MyString.IsDateTime(date1))
                    {
                        string date2 = MyUtil.NoNullString(objDataView.Table.Rows[0]["t1"]).Trim();
                        if (date2 != "")
                        {
                            USInfo.NoExpired = false;
                            
                            if (MyString.IsDateTime(date2))
                            {
                                //存储的是日期格式
                                DateTime dtTmp1 = MyDateTime.Parse(date1);
                                DateTime dtTmp2 = MyDateTime.Parse(date2);
                                // The earlier of the two dates becomes the start, so a reversed
                                // pair is accepted.
                                USInfo.StartUseDate = ((dtTmp1 >= dtTmp2) ? dtTmp2 : dtTmp1);
                                USInfo.EndUseDate = ((dtTmp1 >= dtTmp2) ? dtTmp1 : dtTmp2);
                            }
                            else if (MyString.IsInteger(date2))
                            {
                                DateTime dtTmp1 = MyDateTime.Parse(date1);
                                int lendays = MyUtil.ParseToInteger(date2);
                                // Example: a start date with t1 = "30" ends 30 days later. A
                                // negative count puts the end before the start, and the swap below
                                // still keeps StartUseDate no later than EndUseDate.
                                DateTime dtTmp2 = dtTmp1.AddDays(lendays);
                                USInfo.StartUseDate = ((dtTmp1 >= dtTmp2) ? dtTmp2 : dtTmp1);
                                USInfo.EndUseDate = ((dtTmp1 >= dtTmp2) ? dtTmp1 : dtTmp2);
                            }
                            else        //t1为其他格式 
                            {
                                DateTime dtTmp1 = MyDateTime.Parse(date1);
                                // When t1 is neither a date nor an integer, the period ends at the
                                // same fixed timestamp used for open-ended ranges below.
                                DateTime dtTmp2 = new DateTime(2050, 12, 31, 23, 59, 59);
                                USInfo.StartUseDate = dtTmp1;
                                USInfo.EndUseDate = dtTmp2;
                            }

                        }
                        else
                        {
                            //用户使用无年限限制 
                            USInfo.NoExpired = false;                            
                            DateTime dtTmp1 = MyDateTime.Parse(date1);
                            DateTime dtTmp2 = new DateTime(2050, 12, 31, 23, 59, 59);
                            USInfo.StartUseDate = dtTmp1;
                            USInfo.EndUseDate = dtTmp2;
                        }
                    }
                    else
                    {
                        //用户使用无年限限制 
                        USInfo.NoExpired = true;
                    }

                    //查询范围 
                    arrList = MyString.SplitDateCondition(MyUtil.NoNullString(objDataView.Table.Rows[0]["QueryTime"]).Trim());
					// With one QueryTime item the range starts there and stays open-ended. With
					// two, the range is ordered as with the usage period. Any other count, zero or
					// three and more, sets NoDateLimit with a wide fixed range.
					switch (arrList.Count){
						case 1:
							USInfo.NoDateLimit = false;
							USInfo.UserDataStartDate = MyDateTime.Parse(arrList[0].ToString());
							USInfo.UserDataEndDate = new DateTime(2050, 12, 31, 23, 59, 59);
							break;
						case 2:
							USInfo.NoDateLimit = false;
							DateTime dtTmp1 = MyDateTime.Parse(arrList[0].ToString());
							DateTime dtTmp2 = MyDateTime.Parse(arrList[1].ToString());
							USInfo.UserDataStartDate = ((dtTmp1 >= dtTmp2) ? dtTmp2 : dtTmp1);
							USInfo.UserDataEndDate = ((dtTmp1 >= dtTmp2) ? dtTmp1 : dtTmp2);
							break;
						default:
							USInfo.NoDateLimit = true;
							USInfo.UserDataStartDate = new DateTime(1990, 1, 1, 0, 0, 0);
							USInfo.UserDataEndDate = new DateTime(2050, 12, 31, 23, 59, 59);
							break;
					}
					//可以查询的用户ID或称号码
					arrList = MyString.SplitStringCondition(MyUtil.NoNullString(objDataView.Table.Rows[0]["QueryTelNumber"]));
					for (int i = 0; i < arrList.Count; i++) {
						USInfo.UserTelNumber += arrList[i].ToString() + ",";
					}
					if (USInfo.UserTelNumber != "") {
						USInfo.UserTelNumber = MyString.Left(USInfo.UserTelNumber, USInfo.UserTelNumber.Length - 1);
					}
					//是否可以修改备注 
					USInfo.UpdateRemark = MyUtil.NoNullString(objDataView.Table.Rows[0]["UpdateRemark"]).ToUpper().Equals("N") ? "N" : "Y";
                    // Only the WebAdmin lookup is guarded, so a failure such as a missing column
                    // gives "N". The other column reads are not guarded, and non-MyException
                    // errors from them leave this method unwrapped.
                    try
                    {
                        //是否为网管员 
                        USInfo.WebAdmin = MyUtil.NoNullString(objDataView.Table.Rows[0]["WebAdmin"]).ToUpper().Equals("N") ? "N" : "Y";
                    }
                    catch (Exception ex)
                    {
                        Log.SaveLog("get web administrator error:" + ex.Message);
                        USInfo.WebAdmin = "N";
                    }
                    USInfo.lRcdInDays = MyUtil.ParseToInteger(MyUtil.NoNullString(objDataView.Table.Rows[0]["RecordInDays"]));
				}
				else {
					//未找到有效的用户数据 
					Log.SaveLog("GetUserSecurity Get Security Data Failed." + (objDataView == null ? "null" : objDataView.Count.ToString()));
					USInfo.OK = false;
				}
			}
			catch (MyException me) {
				// Only MyException is caught and rewrapped with the localized message and the
				// original as inner exception; other exception types propagate unchanged.
				throw new MyException(Language.SetStringLanguage("Err_GetUserSecurity"), me);
			}
		}
		else {
			//没有提供用户名或没有安全数据库文件 
			Log.SaveLog("GetUserSecurity No UserName or wrong Path, UserName = " + sUsername + ",Path = " + sSecurityPath);
			USInfo.OK = false;
		}

		return USInfo;
	}


    /// <summary>
    /// Needs a current HttpContext with a session. Response.Redirect ends the response, so code
    /// after a call to this method does not run.
    /// </summary>
    public static void UserLogOut()
    {
		UserUtil.ClearUserTmpFile();

        System.Web.HttpContext.Current.Session.RemoveAll();
        System.Web.Security.FormsAuthentication.SignOut();
        System.Web.HttpContext.Current.Response.Redirect("Login.aspx");
    }

	/// <summary>
	/// Returns -1 when the user name or new password is empty or the old password fails
	/// verification; otherwise it returns MsAccess.ExecuteUpdate's result. Every exception,
	/// including Trim on a null user name, leaves as MyException.
	/// </summary>
	public static int ChangePassword(string username, string oldpassword, string newpassword)
	{
		int iRet;
		string sUsername;
		try {
			sUsername = username.Trim();
			if (sUsername != "" && newpassword != "") {
				if (GetUserSecurity(sUsername, oldpassword).OK) {
					// The row is matched on user name alone, after the old password was checked
					// above; quotes are doubled as in the lookup.
					string sql = "update [SysAccount] set [Password] = '" + (newpassword ?? "").Replace("'", "''") + "' where [username] = '" + sUsername.Replace("'", "''") + "'";
					iRet = MsAccess.ExecuteUpdate(MsAccess.ConnectDatabase(sSecurityPath, ""), sql);
				}
				else {
					iRet = -1;
				}
			}
			else {
				iRet = -1;
			}
		}
		catch (MyException me) {
			throw new MyException(Language.SetStringLanguage("Err_ChangePas"), me);
		}
		catch (Exception ex) {
			throw new MyException(Language.SetStringLanguage("Err_ChangePas"), ex);
		}
		return iRet;
	}
}
