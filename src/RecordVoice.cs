/*
 * Converts a recorded voice file into a playable target file by dispatching on the file's type
 * string to one of several native converter libraries, then optionally boosting its volume.
 * ConvertFile is the public static entry point. It may first decrypt the source into tmpplay, then
 * calls StartConvert, polls GetProgress once a second for up to 120 seconds, and calls StopConvert
 * in its finally block. On the multichannel fihocodec path the chosen channel (0 to 15) is kept in
 * the ASP.NET session under userconvertchannel, so StartConvert must run before GetProgress and
 * StopConvert in the same session.
 */
using Microsoft.VisualBasic;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Runtime.InteropServices;
using System.IO;

/// <summary>
/// RecordVoice 的摘要说明
/// </summary>
public class RecordVoice
{
    /// <summary>
    /// 和GX_StartCvtToFileWave配套使用的参数，标识语音压缩类型64kbps
    /// </summary>
    const int COMPRESS_TYPE_64KBPS = 0;

    /// <summary>
    /// 和GX_StartCvtToFileWave配套使用的参数，标识语音压缩类型32kbps
    /// </summary>
    const int COMPRESS_TYPE_32KBPS = 1;

    /// <summary>
    /// 和GX_StartCvtToFileWave配套使用的参数，标识语音压缩类型GSM
    /// </summary>
    const int COMPRESS_TYPE_GSM = 4;

    /// <summary>
    /// 初始化语音压缩程序。
    /// 返回值：0 初始化成功 -1 初始化失败
    /// </summary>
    [DllImport("VoiceCvt.dll")]
    private static extern Int16 GX_InitCvt();

    /// <summary>
    /// 开始转换成一个WAV文件格式的语音文件
    /// sourcefile 带路径的源文件名称
    /// targetfile 带路径的目标文件路径
    /// compresstype 语音压缩类型
    /// </summary>
    [DllImport("VoiceCvt.dll")]
    private static extern Int16 GX_StartCvtToFileWave(string sourcefile, string targetfile, UInt16 compresstype, double Factor);

    /// <summary>
    /// 停止转换，该方法只在转换过程中用户主动停止时调用
    /// </summary>
    [DllImport("VoiceCvt.dll")]
    private static extern Int16 GX_StopCvtToFileWave();

    /// <summary>
    /// 获取转换的进度 在启动转换之后 调用该方法获取转换进度 单位为%
    /// </summary>
    [DllImport("VoiceCvt.dll")]
    private static extern Int16 GX_GetCvtVoiceProcess();

    /// <summary>
    /// 新华互联2.x版本，将NTC-8K片发送的8Kdimm语音录音文件转换成alaw编码。
    /// </summary>
    /// <param name="Source">源文件全路径</param>
    /// <param name="Target">目标文件全路径</param>
    [DllImport("NcToLaw.dll", CharSet = CharSet.Ansi)]
    private static extern int cvtNetCodeToAlaw(string Source, string Target);

    /// <summary>
    /// 华知声编码转换2.x版本，将华知声8Kdimm语音录音文件转换成alaw编码。
    /// </summary>
    /// <param name="Source">源文件全路径</param>
    /// <param name="target">目标文件全路径</param>
    /// <param name="WaveFormat">目标文件编码格式，-1：ALAW；-2：PCM UNSIGNED 8 BIT；-3：PCM SIGNED 16 BIT LITTIL-ENDIAN；</param>
    /// <returns>返回-1失败 0成功</returns>
    [DllImport("Phonicfox.dll", CharSet = CharSet.Ansi)]
    private static extern int phonicFox2Wav(string Source, string target, int WaveFormat);

    /// <summary>
    /// 新华互联3.x版本，将NTC-8K片发送的8Kdimm语音录音文件转换成alaw/pcm/mp3编码。
    /// </summary>
    /// <param name="Source">源文件全路径</param>
    /// <param name="Target">目标文件全路径</param>
    /// <param name="SourceCodec">源文件编码格式，1:ALAW 64kbps;2:PCM 64kbps;3:VDVC 8Kbps;4:新华互联 G72X存储格式</param>
    /// <param name="DestCodec">目标文件编码格式，1:ALAW;2:PCM;3:MP3 64kbps;4:VDVC 8Kbps</param> 
    /// <returns>返回-1失败 -15正在转换 -16转换完成 0成功 大于0该值为转换进度</returns>
    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_FihoCodec(string Source, int SourceCodec, string Target, int DestCodec);

    /// <summary>
    /// 新华互联3.x版本，获取当前录音文件的转换进度。
    /// </summary>
    /// <returns>返回-1失败 -15正在转换 -16转换完成 0成功1-100进度</returns>
    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_GetConvertProgress();

    /// <summary>
    /// 新华互联3.x版本，停止当前文件转换。
    /// </summary>
    /// <returns>返回-1失败 0成功</returns>
    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_StopConvert();

    /// <summary>
    /// Returns the index of an idle conversion channel; StartConvert accepts only 0 to 15 and
    /// treats any other value as no free channel.
    /// </summary>
    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_GetFreeTransFormChannel();

    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_SetAGCStrength(int channelID, int value);

    /// <summary>
    /// 根据编码ID，开始执行编码转换。
    /// </summary>
    /// <param name="channelID">编码ID，有效区间[0-15]</param>
    /// <param name="sourcefile">源文件全路径</param>
    /// <param name="lSourceCodec">源文件编码格式</param>
    /// <param name="targetfile">目标文件全路径</param>
    /// <param name="lDestCodec">目标文件编码格式</param>
    /// <returns>返回-1失败 -15正在转换 -16转换完成 0成功其他正数为转换进度</returns>
    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_FihoCodec(int channelID, string sourcefile, int lSourceCodec, string targetfile, int lDestCodec);

    /// <summary>
    /// ConvertFile treats a return of 0 as success and then expects the boosted file to exist at
    /// targetfile.
    /// </summary>
    [DllImport("VoiceBoost.dll", CharSet = CharSet.Ansi)]
    private static extern int VoiceBoost(string sourcefile, string targetfile, float gain);

    /// <summary>
    /// 获取编码转换进度
    /// </summary>
    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_GetConvertProgress(int channelID);

    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_StopConvert(int channelID);

    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_streamStartDecode(int channelID, string sourcefile, int lSourceCodec, int lDestCodec);

    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_streamGetDecodeDataSize(int channelID);

    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_streamGetDecodeData(int channelID, int offset, int length, ref int pDestBuf, int lDestBufSize);

    [DllImport("fihocodec.dll", CharSet = CharSet.Ansi)]
    private static extern int cvt_mul_streamStopDecode(int channelID);

    /// <summary>
    /// Used on StartConvert's version-specific path. GetProgress reports 100 at once for it,
    /// because the conversion is complete when this call returns.
    /// </summary>
    [DllImport("wavkit.dll", CharSet = CharSet.Ansi)]
    private static extern int g729_2_pcm(string sourcefile, string targetname);

    [DllImport("wavkit.dll", CharSet = CharSet.Ansi)]
    private static extern int g729_2_alaw(string sourcefile, string targetname);

    [DllImport("wavkit.dll", CharSet = CharSet.Ansi)]
    private static extern int g729_2_mp3(string sourcefile, string targetname);

    public RecordVoice()
    {
    }

    /// <summary>
    /// 用户级获取可用的转换声道
    /// </summary>
    private static int getUsableConvertChannel()
    {
        return cvt_mul_GetFreeTransFormChannel();
    }
    /// <summary>
    /// 开始转换
    /// </summary>
    /// <param name="fihoboost">转换后是否需要进行音量增强</param>
    private static long StartConvert(string path, string target, double amplification, string type, ref bool fihoboost)
    {
        // Cleared first so every early return reports no boost; only the two multichannel
        // fihocodec branches set it true, after a start call.
        fihoboost = false;
        int userconvertchannel = -1;
        try
        {
            // An empty type, or any type not listed in the switch, returns -1, which ConvertFile
            // logs as a failed start.
            if (type != "")
            {
                switch (type.ToUpper())
                {
                    case "VC2":
                        // If initialisation does not return 0, the case breaks and falls to the -1
                        // below. Amplification is handed to this converter as its factor, and
                        // fihoboost stays false, so no separate boost runs afterwards.
                        if (GX_InitCvt() == 0)
                        {
                            return GX_StartCvtToFileWave(path, target, COMPRESS_TYPE_32KBPS, amplification);
                        }
                        break;
                    case "NTC":
                    case "VD8":
                        //新华互联2.x版本
                        if (MyVersion.VERSION.ToUpper().Equals("1.00A49S3"))
                        {
                            System.Web.HttpContext.Current.Session["userconvertchannel"] = -1;
                            return g729_2_mp3(path, target);
                        }
                        else
                        {
                            // Any other version takes a free multichannel slot. The channel is
                            // saved in session before starting so that GetProgress and StopConvert
                            // can address it later.
                            userconvertchannel = getUsableConvertChannel();
                            if (userconvertchannel >= 0 && userconvertchannel < 16)
                            {
                                System.Web.HttpContext.Current.Session["userconvertchannel"] = userconvertchannel;
                                // Source codec 3 is used for these types. The raw return goes back
                                // to ConvertFile, which proceeds only on 0 or -15.
                                long convertresult = cvt_mul_FihoCodec(userconvertchannel, path, 3, target, 0);
                                fihoboost = true;
                                return convertresult;
                            }
                            else
                            {
                                // Storing -1 marks no channel, so the StopConvert in ConvertFile's
                                // finally block skips the native stop and logs a failed stop
                                // instead.
                                System.Web.HttpContext.Current.Session["userconvertchannel"] = -1;
                                Log.SaveLog("no free convert channel for file [" + path + "]");
                                return -1;
                            }
                        }
                    case "FH2":
                        //华知声编码3.x版本
                        userconvertchannel = getUsableConvertChannel();
                        if (userconvertchannel >= 0 && userconvertchannel < 16)
                        {
                            System.Web.HttpContext.Current.Session["userconvertchannel"] = userconvertchannel;
                            long result = cvt_mul_FihoCodec(userconvertchannel, path, 1, target, 0);
                            fihoboost = true;
                            return result;
                        }
                        else
                        {
                            System.Web.HttpContext.Current.Session["userconvertchannel"] = -1;
                            Log.SaveLog("no free convert channel for file [" + path + "]");
                            return -1;
                        }
                    case "DEC":
                        //新华互联3.x版本语音解密和格式转换
                        try
                        {
                            // Single-channel conversion. Its own catch turns an exception from the
                            // native call into -1 instead of letting it reach the outer handler.
                            return cvt_FihoCodec(path, 3, target, 0);
                        }
                        catch (Exception ex)
                        {
                            Log.SaveLog("!StartConvert" + ex.Message + "\r\n" + ex.StackTrace);
                            return -1;
                        }
                    case "WAV":
                    case "MP3":
                        // Already playable formats are copied as they are. File.Copy without
                        // overwrite throws if the target exists, and that exception propagates to
                        // ConvertFile's catch.
                        File.Copy(path, target);
                        return 0;
                }
                return -1;
            }
            else
            {
                return -1;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    /// <summary>
    /// Returns a percentage, a negative status, or -1 for an empty or unknown type. ConvertFile's
    /// loop stops on 100 or more, on -16, and on any negative value other than -15.
    /// </summary>
    private static long GetProgress(string type)
    {
        if (type != "")
        {
            switch (type.ToUpper())
            {
                case "VC2":
                    return GX_GetCvtVoiceProcess();
                case "NTC":
                case "VD8":
                case "FH2":
                    // FH2 always reads its channel. NTC and VD8 skip the channel only under the
                    // version string that StartConvert handles synchronously.
                    if (!type.ToUpper().Equals("FH2") && MyVersion.VERSION.ToUpper().Equals("1.00A49S3"))
                    {
                        // g729_2_mp3 in StartConvert has finished when it returns
                        return 100;
                    }
                    // Unboxes the channel that StartConvert stored in session. An out-of-range
                    // value breaks to the -1 return, which ends ConvertFile's polling as a
                    // failure.
                    int userconvertchannel = (int)System.Web.HttpContext.Current.Session["userconvertchannel"];
                    if (userconvertchannel >= 0 && userconvertchannel < 16)
                    {
                        return cvt_mul_GetConvertProgress(userconvertchannel);
                    }
                    break;
                case "DEC":
                    return cvt_GetConvertProgress();
                case "WAV":
                case "MP3":
                    // Copies finish inside StartConvert, so they report completion at once.
                    return 100;
            }
            return -1;
        }
        else
        {
            return -1;
        }
    }
    /// <summary>
    /// ConvertFile's finally block runs this after every attempt, successful or not, so it also
    /// frees the channel after a normal completion; its return value is ignored there.
    /// </summary>
    private static long StopConvert(string type)
    {
        if (type != "")
        {
            int userconvertchannel = -1;
            switch (type.ToUpper())
            {
                case "VC2":
                    return GX_StopCvtToFileWave();
                case "NTC":
                case "VD8":
                case "FH2":
                    userconvertchannel = (int)System.Web.HttpContext.Current.Session["userconvertchannel"];
                    if (userconvertchannel >= 0 && userconvertchannel < 16)
                    {
                        // The session is reset before the native stop, so a later call in this
                        // session finds no channel to stop.
                        System.Web.HttpContext.Current.Session["userconvertchannel"] = -1;
                        return cvt_mul_StopConvert(userconvertchannel);
                    }
                    break;
                case "DEC":
                    return cvt_StopConvert();
                // Only WAV returns 0 here; MP3 reaches the default case and returns -1.
                case "WAV":
                    return 0;
                default:
                    return -1;
            }
            // Reached only for NTC, VD8 or FH2 when the session holds no valid channel, for
            // example after the version-specific path or after no free channel was found.
            Log.SaveLog("convert channel " + userconvertchannel.ToString() + " stop convert failed");
            return -1;
        }
        else
        {
            return -1;
        }
    }
    /// <summary>
    /// 转换文件到wav格式
    /// </summary>
    public static int ConvertFile(string rcdfilepath, string target, double amplification)
    {
        // Returns 0 on success. Returns -1 on a missing source, empty type, failed start, failed
        // progress, timeout or failed boost. Returns -2 when the boost call reported success but
        // one of the two files is missing. Exceptions inside the conversion become a localized
        // MyException.
        string sourcefile = rcdfilepath.Trim();
        if (System.IO.File.Exists(sourcefile))
        {
            string sourceformat = MyFileAccess.GetFileType(sourcefile).ToUpper();
            if (DecryptFile.needDecriptFile(sourcefile))
            {
                FileInfo fi = new FileInfo(sourcefile);
                // The decrypted copy goes to tmpplay. Its name is built from the original file
                // name, a yyyyMMddHHmmss timestamp and the upper-cased type as extension, so
                // repeated plays in different seconds do not collide.
                string decryptfile = MyServer.GetPath("~/") + "tmpplay\\detmp_" + fi.Name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "." + sourceformat;
                // If decryption does not return 0, sourcefile stays the encrypted original and
                // conversion is attempted on it.
                if (DecryptFile.decryptRecordFile(sourcefile, decryptfile) == 0)
                {
                    sourcefile = decryptfile;
                }
            }
            // The type string selects the converter in StartConvert, GetProgress and StopConvert;
            // an empty one is logged and rejected.
            if (sourceformat != "")
            {
                try
                {
                    bool fihoboost = false;
                    long startconvert = StartConvert(sourcefile, target, amplification, sourceformat, ref fihoboost);
                    // 0 means started and -15 means converting; any other start result is logged
                    // and returns -1.
                    if (startconvert == 0 || startconvert == -15)
                    {
                        DateTime StartTime = DateTime.Now;
                        long ProcessTime = 0;
                        long ProcessProgress = 0;
                        // progress: -1 failed, -15 converting, -16 done, 0-100 percent
                        while (((ProcessProgress >= 0) || (ProcessProgress == -15)) && ((ProcessProgress < 100) && (ProcessTime < 120)))
                        {
                            System.Threading.Thread.Sleep(1000);
                            ProcessProgress = GetProgress(sourceformat);
                            ProcessTime = MyDateTime.GetDateDiffWithSecond(StartTime, DateTime.Now);
                        }
                        // Fails on -1, or on a timeout where neither 100 nor -16 was reached. For
                        // example, 95 at 120 seconds fails, while -16 at any time succeeds.
                        if ((ProcessProgress == -1) || ((ProcessProgress < 100) && (ProcessProgress != -16) && (ProcessTime >= 120)))
                        {
                            Log.SaveLog("Convert failed or overtime (" + ProcessProgress.ToString() + "), Source = " + sourcefile + " Target" + target);
                            return -1;
                        }
                        else
                        {
                            if (fihoboost)
                            {
                                // The gain is clamped to 1..10, so 0.5 becomes 1 and 15 becomes
                                // 10.
                                if (amplification < 1)
                                {
                                    amplification = 1;
                                }
                                if (amplification > 10)
                                {
                                    amplification = 10;
                                }
                                // The boosted copy gets _boost before the last dot, so d:\x\a.wav
                                // becomes d:\x\a_boost.wav. A target without a dot makes Insert
                                // throw, and the exception lands in the catch below.
                                string boosttarget = target.Insert(target.LastIndexOf('.'), "_boost");
                                if (VoiceBoost(target, boosttarget, (float)amplification) == 0)
                                {
                                    // The unboosted file is replaced only when both files exist;
                                    // otherwise -2 is returned and both files are left as they
                                    // are.
                                    if (System.IO.File.Exists(boosttarget) && System.IO.File.Exists(target))
                                    {
                                        System.IO.File.Delete(target);
                                        System.IO.File.Move(boosttarget, target);
                                        return 0;
                                    }
                                    else
                                    {
                                        return -2;
                                    }
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                    else
                    {
                        Log.SaveLog("Can not convert file [" + sourcefile + "] " + startconvert.ToString());
                        return -1;
                    }
                }
                catch (Exception ex)
                {
                    // The error is recorded with both paths and then replaced by a localized
                    // MyException; the finally block still stops the converter.
                    Debug.Errdeal(ex, "Source = " + sourcefile + " Target = " + target);
                    throw new MyException(Language.SetStringLanguage("Err_CvtVoice"));
                }
                finally
                {
                    StopConvert(sourceformat);
                }
            }
            else
            {
                Log.SaveLog("Unknow file format [" + sourcefile + "]");
                return -1;
            }
        }
        else
        {
            Log.SaveLog("Source file not found [" + sourcefile + "]");
            return -1;
        }
    }
}
