/*
 * Wraps two native codec functions: one tells from a path whether a recording is encrypted, the
 * other turns an encrypted recording into a plain file. decryptRecordFile picks a source code from
 * the file extension, sets the voice mask password immediately before every decrypt call, and
 * returns the native result, or -1 when the source is missing.
 */
using System;
using System.IO;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;

public class DecryptFile {
    private const string RCD_PASSWORD = "<RCD_PASSWORD>";

    [DllImport("SolsaLinCodec.dll")]
    private static extern int cvt_SetVoiceMask(string pass);

    [DllImport("SolsaLinCodec.dll")]
    private static extern int cvt_DecryptFile(String sourcefile, int sourcecode, String targetfile);
    public DecryptFile() {
    }

    public static bool needDecriptFile(String filepath) {
        try {
            string sourcepath = filepath.Trim();

            if ((!sourcepath.Equals("")) && (File.Exists(sourcepath))) {
                // A path counts as encrypted when its fifth character from the end is E, for
                // example a name ending in E.wav. A missing file, or a path shorter than 5
                // characters, returns false.
                return sourcepath.Substring(sourcepath.Length - 5, 1).ToUpper().Equals("E");
            } else {
                return false;
            }
        } catch (Exception) {
            return false;
        }
    }

    public static int decryptRecordFile(String sourcefile, String targetfile) {
        int scode;
        string sourcepath = sourcefile.Trim();
        if ((!sourcepath.Equals("")) && (File.Exists(sourcepath))) {
            // The extension is read as the last three characters in upper case, so wav and WAV
            // match alike. An unlisted extension passes -1 to the native call.
            string fileextend = sourcepath.Substring(sourcepath.Length - 3).ToUpper();
            if (fileextend.Equals("WAV")) {
                scode = 0;
            } else if ((fileextend.Equals("NTC")) || (fileextend.Equals("VD8"))) {
                scode = 3;
            } else if (fileextend.Equals("FH2")) {
                scode = 1;
            } else if (fileextend.Equals("MP3")) { 
                scode = 38;
            } else {
                scode = -1;
            }

            DecryptFile.cvt_SetVoiceMask(RCD_PASSWORD);

            return DecryptFile.cvt_DecryptFile(sourcepath, scode, targetfile);
        } else {
            return -1;
        }
    }
}
