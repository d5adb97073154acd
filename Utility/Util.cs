/*
 * Static helpers shared across the program: JSON conversion through DataContractJsonSerializer and
 * UTF-8, Unix-epoch time conversion, reflection-based property dumps and form encoding, and file
 * wrappers. The file wrappers report failure by returning false or null, store a code in the
 * shared errorNo and usually log. The HTTP GET/POST/PUT/DELETE helpers send form-encoded bodies,
 * return the response text or null, and hand the CookieContainer back so cookies carry across
 * calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Utility
{
  public class Util
  {
    /// <summary>
    /// Holds the code of the last failure. Success paths never clear it, so it is meaningful only
    /// right after a call has returned false or null.
    /// </summary>
    public static ErrorNum errorNo;

    /// <summary>
    /// A null json returns default(T). Empty or malformed JSON makes ReadObject throw, and the
    /// exception propagates.
    /// </summary>
    public static T Deserialize<T>(string json)
    {
      if (json == null) return default(T);

      T obj = default(T);
      DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
      using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
      {
        obj = (T)serializer.ReadObject(stream);
      }
      return obj;
    }

    public static string Serialize<T>(T t)
    {
      StringBuilder sb = new StringBuilder();
      DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
      using (MemoryStream stream = new MemoryStream())
      {
        serializer.WriteObject(stream, t);
        sb.Append(Encoding.UTF8.GetString(stream.ToArray()));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Builds an unspecified-kind DateTime from the epoch, then adds offset seconds. For example,
    /// timestamp 0 with offset 32400 gives 1970-01-01 09:00.
    /// </summary>
    public static DateTime timestamp2Datetime(int timestamp, Int32 offset)
    {
      DateTime time = (new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(timestamp);
      time = time.AddSeconds(offset);
      return time;
    }

    /// <summary>
    /// ToUniversalTime treats Local and Unspecified values as local time and leaves Utc unchanged.
    /// Convert.ToInt32 rounds to the nearest second and throws OverflowException past the Int32
    /// range, which ends in January 2038. For example, 1970-01-01 00:00:10 UTC gives 10.
    /// </summary>
    public static int datetime2Timestamp(DateTime dt)
    {
      DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0);
      return Convert.ToInt32((dt.ToUniversalTime() - startTime).TotalSeconds);
    }

    /// <summary>
    /// Writes each public property as name, type and value. A getter that throws, including
    /// indexers, which need arguments that GetValue here doesn't supply, is reported on the console
    /// and skipped.
    /// </summary>
    public static string dumpObjProperty(object obj)
    {
      StringBuilder sb = new StringBuilder();
      PropertyInfo[] properties = obj.GetType().GetProperties();
      foreach (var item in properties)
      {
        try
        {
          sb.Append(string.Format("Name = {0}, Type = {1}\nValue = {2}\n",
          item.Name, item.PropertyType.ToString(), Convert.ToString(item.GetValue(obj, null))));
        }
        catch (Exception)
        {
          Console.WriteLine("Cannot show property '{0}' of '{1}'", item.Name, Convert.ToString(obj));
          continue;
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Null and "" count as equal; otherwise the comparison is ordinal and case-sensitive. For
    /// example, (null, "") gives true and ("a", "A") gives false.
    /// </summary>
    public static bool isStringEqual(string str1, string str2)
    {
      if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
        return true;
      else if (str1 != str2)
        return false;
      return true;
    }

    /// <summary>
    /// Overwrites the file. In plain mode it writes UTF-8 with a byte-order mark; in encrypt mode
    /// it writes the raw bytes from Encryption.Encrypt. Use the same bEncrypt value in
    /// readFromFile.
    /// </summary>
    public static bool writeToFile(string str, string path, bool bEncrypt = false)
    {
      if (String.IsNullOrWhiteSpace(path))
      {
        Util.errorNo = ErrorNum.ERR_PARAM;
        return false;
      }

      try
      {
        if (bEncrypt == true)
        {
          Byte[] enc_bytes = Encryption.Encrypt(str);
          File.WriteAllBytes(path, enc_bytes);
        }
        else
          File.WriteAllText(path, str, Encoding.UTF8);
      }
      catch (Exception e)
      {
        Util.errorNo = ErrorNum.ERR_FILE;
        Log.Write(LogLevel.ERROR, "Write file {0} failed ({1})", path, e.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Writes exactly one line per call: CR and LF are removed, the text is trimmed and one newline
    /// is added. It makes up to 10 immediate attempts with no delay, and only the last exception
    /// message is logged.
    /// </summary>
    public static bool appendToFile(string str, string path)
    {
      String err_detail = null;

      if (String.IsNullOrWhiteSpace(path) || String.IsNullOrEmpty(str))
      {
        Util.errorNo = ErrorNum.ERR_PARAM;
        return false;
      }

      int retry = 10;
      while (retry > 0)
      {
        try
        {
          File.AppendAllText(path, str.Replace("\r", "").Replace("\n", "").Trim() + Environment.NewLine, Encoding.UTF8);
          break;
        }

        catch (Exception e)
        {
          err_detail = e.Message;
          retry--;
          continue;
        }
      }

      // A break leaves retry above zero, so reaching zero means all 10 attempts failed.
      if (retry <= 0)
      {
        Util.errorNo = ErrorNum.ERR_FILE;
        Log.Write(LogLevel.ERROR, "Append file {0} failed. ({1})", path, err_detail);
        return false;
      }

      return true;
    }

    /// <summary>
    /// File.Delete does not throw for a file that doesn't exist, so that case returns true. A blank
    /// path returns false without setting errorNo.
    /// </summary>
    public static bool deleteFile(string path)
    {
      if (String.IsNullOrWhiteSpace(path))
        return false;

      try
      {
        File.Delete(path);
        return true;
      }
      catch (Exception e)
      {
        Util.errorNo = ErrorNum.ERR_FILE;
        Log.Write(LogLevel.ERROR, "Delete file {0} failed. ({1})", path, e.Message);
      }

      return false;
    }

    /// <summary>
    /// Directory.Delete without the recursive flag throws for a non-empty directory, which ends in
    /// a logged false.
    /// </summary>
    public static bool deleteDir(string path)
    {
      if (String.IsNullOrWhiteSpace(path))
        return false;

      try
      {
        Directory.Delete(path);
        return true;
      }
      catch (Exception e)
      {
        Util.errorNo = ErrorNum.ERR_FILE;
        Log.Write(LogLevel.ERROR, "Delete dir {0} failed. ({1})", path, e.Message);
      }

      return false;
    }

    /// <summary>
    /// SetAttributes replaces every attribute with Hidden alone, clearing flags such as ReadOnly.
    /// </summary>
    public static bool hideFile(string path)
    {
      if (String.IsNullOrWhiteSpace(path))
        return false;

      try
      {
        File.SetAttributes(path, FileAttributes.Hidden);
        return true;
      }
      catch (Exception e)
      {
        Util.errorNo = ErrorNum.ERR_FILE;
        Log.Write(LogLevel.ERROR, "Set file {0} hidden failed. ({1})", path, e.Message);
      }

      return false;
    }

    public static bool CheckFileExist(string path)
    {
      if (String.IsNullOrWhiteSpace(path))
        return false;

      try
      {
        return File.Exists(path);
      }
      catch (Exception e)
      {
        Util.errorNo = ErrorNum.ERR_FILE;
        Log.Write(LogLevel.ERROR, "Check file {0} existence failed. ({1})", path, e.Message);
      }

      return false;
    }

    /// <summary>
    /// Returns null in three cases: a blank path (ERR_PARAM), a missing file (ERR_FILE, not logged)
    /// or a read error (ERR_FILE, logged). ReadAllText detects a byte-order mark, so text from
    /// writeToFile reads back correctly.
    /// </summary>
    public static string readFromFile(string path, bool bEncrypt = false)
    {
      if (String.IsNullOrWhiteSpace(path))
      {
        Util.errorNo = ErrorNum.ERR_PARAM;
        return null;
      }

      if (File.Exists(path))
      {
        try
        {
          if (bEncrypt == true)
          {
            byte[] bytes = File.ReadAllBytes(path);
            return Encryption.Decrypt(bytes);
          }
          else
          {
            return File.ReadAllText(path);
          }
        }
        catch (Exception e)
        {
          Util.errorNo = ErrorNum.ERR_FILE;
          Log.Write(LogLevel.ERROR, "Read file {0} failed. ({1})", path, e.Message);
        }
      }
      else
      {
        Util.errorNo = ErrorNum.ERR_FILE;
      }

      return null;
    }

    /// <summary>
    /// The reference is written back only into this local parameter. Response cookies still reach
    /// the caller's container because it is the same object; with null, no cookies are kept.
    /// </summary>
    public static String GET(string URL, CookieContainer cookie = null)
    {
      return GET(URL, ref cookie);
    }

    public static String GET(string URL, ref CookieContainer cookie)
    {
      try
      {
        HttpWebRequest Http;   //HttpWebRequestクラスを作成
        Http = (HttpWebRequest)WebRequest.Create(URL);
        Http.Method = WebRequestMethods.Http.Get; //メソッドを取得に設定
        Http.ContentType = "application/x-www-form-urlencoded";
        Http.CookieContainer = cookie;

        StringBuilder str = new StringBuilder();
        // A non-success HTTP status makes GetResponse throw WebException, which ends in a null
        // result.
        using (StreamReader Sr = new StreamReader(Http.GetResponse().GetResponseStream()))
        {
          str.Append(Sr.ReadToEnd());
        }
        cookie = Http.CookieContainer;
        return str.ToString();
      }
      catch (Exception e)
      {
        Log.Write(LogLevel.ERROR, string.Format("Exception in GET: {0}", e.Message));
        Util.errorNo = ErrorNum.ERR_EXCEPTION;
      }

      return null;
    }

    public static String POST(String URL, object obj, CookieContainer cookie = null) { return transmitForm(URL, obj, WebRequestMethods.Http.Post, cookie); }
    public static String POST(String URL, object obj, ref CookieContainer cookie) { return transmitForm(URL, obj, WebRequestMethods.Http.Post, ref cookie); }
    public static String PUT(String URL, object obj, CookieContainer cookie = null) { return transmitForm(URL, obj, WebRequestMethods.Http.Put, cookie); }
    public static String PUT(String URL, object obj, ref CookieContainer cookie) { return transmitForm(URL, obj, WebRequestMethods.Http.Put, ref cookie); }
    /// <summary>
    /// WebRequestMethods.Http has no DELETE constant, hence the literal.
    /// </summary>
    public static String DELETE(String URL, object obj, CookieContainer cookie = null) { return transmitForm(URL, obj, "DELETE", cookie); }
    public static String DELETE(String URL, object obj, ref CookieContainer cookie) { return transmitForm(URL, obj, "DELETE", ref cookie); }

    private static String transmitForm(String URL, object obj, String method, CookieContainer cookie = null)
    {
      return transmitForm(URL, obj, method, ref cookie);
    }

    /// <summary>
    /// Builds the body first, because ContentLength must be set before the request stream is
    /// opened. The writer closes the stream before GetResponse sends the request.
    /// </summary>
    private static String transmitForm(String URL, object obj, String method, ref CookieContainer cookie)
    {
      try
      {
        // Generate POST parameters
        string strSend = objToParam(obj);
 
        HttpWebRequest Http = (HttpWebRequest)WebRequest.Create(URL);   //HttpWebRequestクラスを作成
        Http.Method = method;
        Http.CookieContainer = cookie;
        Http.ContentType = "application/x-www-form-urlencoded";
        Http.ContentLength = Encoding.UTF8.GetByteCount(strSend);
 
        StringBuilder str = new StringBuilder();
        // A UTF-8 encoder without a byte-order mark keeps the bytes written equal to
        // ContentLength; a BOM would add 3 bytes.
        using (StreamWriter sw = new StreamWriter(Http.GetRequestStream(), new UTF8Encoding(false)))
        {
          sw.Write(strSend);
        }
     
        using (StreamReader Sr = new StreamReader(Http.GetResponse().GetResponseStream()))
        {
          str.Append(Sr.ReadToEnd());
        }
      
        cookie = Http.CookieContainer;
        return str.ToString();
      }
      catch (Exception e)
      {
        Log.Write(LogLevel.ERROR, string.Format("Exception in {0}: {1}", method, e.Message));
        Util.errorNo = ErrorNum.ERR_EXCEPTION;
      }

      return null;
    }

    /// <summary>
    /// A string argument is sent unchanged and must already be form-encoded. Otherwise each public
    /// readable property becomes Name=escaped-value&amp;, but only non-zero ints and non-blank
    /// strings; other types are left out. For example, {a=5, b="x y", c=0} gives
    /// "a=5&amp;b=x%20y&amp;", keeping the trailing ampersand.
    /// </summary>
    private static string objToParam(object obj)
    {
      StringBuilder param = new StringBuilder();

      if (obj.GetType() == typeof(string))
      {
        String strSend = Convert.ToString(obj);
        return strSend;
      }

      PropertyInfo[] properties = obj.GetType().GetProperties();
      foreach (var item in properties)
      {
        if ((item.GetGetMethod() == null)) continue;

        if (item.PropertyType == typeof(int) && Convert.ToInt32(item.GetValue(obj, null)) != 0)
          param.Append(String.Format("{0}={1}&", item.Name, Uri.EscapeDataString(item.GetValue(obj, null).ToString())));
        else if (item.PropertyType == typeof(String) && !String.IsNullOrWhiteSpace(Convert.ToString(item.GetValue(obj, null))))
          param.Append(String.Format("{0}={1}&", item.Name, Uri.EscapeDataString(item.GetValue(obj, null).ToString())));
      }

      return param.ToString();
    }
  }
}
