/*
 * Holds helpers shared by the other classes: the client IP that SQL.BuildParameter sends as @IP,
 * random text drawn from a chosen alphabet with a cryptographic generator, and the exception log
 * written by the catch blocks in Cryptography, Data and SQL. GetRequestIP and OutputException read
 * HttpContext.Current, so they need an ASP.NET request in progress.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Web;

namespace DalteZo.Service.Method
{
    public class Other
    {
        /// <summary>
        /// 获取远程主机IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetRequestIP()
        {
            string ForwardedFor = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            // The forwarded address is used only when Via and X-Forwarded-For are both present and
            // the request is local. For "a, b" the text after the last comma, trimmed, gives "b";
            // with no comma LastIndexOf returns −1 and the whole header is used.
            if (HttpContext.Current.Request.ServerVariables["HTTP_VIA"] != null && ForwardedFor != null && HttpContext.Current.Request.IsLocal)
                return ForwardedFor.Substring(ForwardedFor.LastIndexOf(',') + 1).Trim(); //获取本机代理转发的客户端IP（代理追加的最后一项）
            return HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"]; //获取直连客户端IP
        }

        /// <summary>
        /// 生成随机文本
        /// </summary>
        /// <param name="MinLen"></param>
        /// <param name="MaxLen"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public static string RandomText(int MinLen, int MaxLen, byte Type)
        {
            // Reversed bounds and unknown Type values both return null. Each alphabet is a
            // space-separated list that is split into single-character strings.
            if (MaxLen < MinLen) return null;
            string Str = string.Empty;
            switch (Type)
            {
                case 1:
                    Str = @"A B C D E F G H I J K L M N O P Q R S T U V W X Y Z a b c d e f g h i j k l m n o p q r s t u v w x y z 0 1 2 3 4 5 6 7 8 9";
                    break;
                case 2:
                    Str = @"A B C D E F G H I J K L M N O P Q R S T U V W X Y Z";
                    break;
                case 3:
                    Str = @"a b c d e f g h i j k l m n o p q r s t u v w x y z";
                    break;
                case 4:
                    Str = @"0 1 2 3 4 5 6 7 8 9";
                    break;
                case 5:
                    Str = @"A B C D E F G H I J K L M N O P Q R S T U V W X Y Z 0 1 2 3 4 5 6 7 8 9 ";
                    break;
                case 6:
                    Str = @"a b c d e f g h i j k l m n o p q r s t u v w x y z 0 1 2 3 4 5 6 7 8 9 ";
                    break;
                case 7:
                    Str = @"A B C D E F 0 1 2 3 4 5 6 7 8 9 ";
                    break;
                default:
                    return null;
            }
            // The alphabets of types 5, 6 and 7 end with a space, so Split adds a trailing empty
            // entry. Drawing it adds nothing, and the loop simply runs again until the length is
            // reached.
            string[] Chars = Str.Split(' ');
            using (RandomNumberGenerator Random = RandomNumberGenerator.Create())
            {
                // The length is drawn from [MinLen, MaxLen), so (8, 12) gives 8 to 11 characters,
                // and equal bounds give exactly MinLen.
                int Length = NextRandom(Random, MinLen, MaxLen);
                string ResultText = string.Empty;
                while (ResultText.Length < Length)
                {
                    ResultText += Chars[NextRandom(Random, 0, Chars.Length)];
                }
                return ResultText;
            }
        }

        /// <summary>
        /// 生成[MinValue, MaxValue)范围内的随机整数
        /// </summary>
        /// <param name="Generator"></param>
        /// <param name="MinValue"></param>
        /// <param name="MaxValue"></param>
        /// <returns></returns>
        private static int NextRandom(RandomNumberGenerator Generator, int MinValue, int MaxValue)
        {
            // The range is computed as a long so that wide spans such as int.MinValue to
            // int.MaxValue do not overflow; an empty or negative range returns MinValue.
            long Range = (long)MaxValue - MinValue;
            if (Range <= 0) return MinValue;
            byte[] Buffer = new byte[4];
            Generator.GetBytes(Buffer);
            // Four random bytes form an unsigned value, and the remainder by Range offsets
            // MinValue, giving a result in [MinValue, MaxValue).
            return (int)(MinValue + BitConverter.ToUInt32(Buffer, 0) % Range);
        }

        /// <summary>
        /// Serializes log appends from concurrent requests within this process.
        /// </summary>
        private static readonly object LogLock = new object();

        /// <summary>
        /// 记录异常信息
        /// </summary>
        /// <param name="Exception"></param>
        public static void OutputException(Exception Exception)
        {
            // "{0:F}" writes the full date and time in the current culture's long pattern.
            string message = "发生时间：" + string.Format("{0:F}", DateTime.Now) + Environment.NewLine +
                             "异常来源：" + Exception.Source + Environment.NewLine +
                             "异常类型：" + Exception.GetType() + Environment.NewLine +
                             "异常信息：" + Exception.Message + Environment.NewLine +
                             "异常堆栈：" + Environment.NewLine + Exception.StackTrace + Environment.NewLine +
                             Environment.NewLine;
            // MapPath resolves the log path against the site root, and AppendAllText creates the
            // file if it does not exist.
            lock (LogLock)
                File.AppendAllText(HttpContext.Current.Server.MapPath("/Exception.Log"), message);
        }
    }
}
