/*
 * Maps each channel number to its telephone number. The map is read once from the chnl table of
 * mdr/ChannelV1.mdb when an instance is built. getTelNumber answers from that map and gives an
 * empty string for any channel it does not hold.
 */
using System;
using System.Collections;

/// <summary>
/// RecordChannels 的摘要说明
/// </summary>
public class RecordChannels
{
    private Hashtable hsChannelList;
    private string chcfgpath = "";

    public RecordChannels()
    {
        this.hsChannelList = new Hashtable();
        this.initChannelList();
    }

    public void initChannelList()
    {
        this.hsChannelList.Clear();
        chcfgpath = MyServer.GetPath("//mdr//ChannelV1.mdb");

        String sql = "select * from chnl";
        System.Data.DataView objDataView = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(chcfgpath, ""), sql);

        if (objDataView != null && objDataView.Count > 0)
        {
            int iReord = objDataView.Count;
            for (int i = 0; i < iReord; i++)
            {
                // A chnl value that is empty or not an integer becomes key 0. Hashtable.Add throws
                // ArgumentException when two rows give the same key, and that stops the load.
                int chan = MyUtil.ParseToInteger(MyUtil.NoNullString(objDataView.Table.Rows[i]["chnl"]).Trim());
                this.hsChannelList.Add(chan, MyUtil.NoNullString(objDataView.Table.Rows[i]["telno"]).Trim());
            }
            objDataView = null;
        }
    }

    public string getTelNumber(int ch)
    {
        if (this.hsChannelList.ContainsKey(ch))
        {
            return MyUtil.NoNullString(this.hsChannelList[ch]);
        }
        else
        {
            return "";
        }
    }
}
