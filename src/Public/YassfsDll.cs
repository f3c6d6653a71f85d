/*
 * Thin P/Invoke wrapper over the native yassfs.dll. Each public static method logs, records any
 * arguments in the shared Params object, calls the matching native function and returns its status
 * unchanged. EncryptBytes and DecryptBytes use a non-negative status as the number of bytes
 * produced. Output strings come back through fixed-size StringBuilder or byte buffers that this
 * class allocates. Callbacks for errors and certificate warnings are handed to native code as
 * Cdecl function pointers.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace bralafen.Public
{
    public class YassfsDll
    {
        /// <summary>
        /// Floor for the scratch buffer sizes in EncryptBytes and DecryptBytes: short inputs still
        /// get at least 33 bytes, plus the IV length when encrypting.
        /// </summary>
        private const int PASSWORD_SIZE = 32;

        /// <summary>
        /// Holds the latest arguments given to Init, the three mount calls and the certificate,
        /// proxy and warning-handler setters; each setter overwrites only its own fields.
        /// </summary>
        private class ParamClass
        {
            public string BaseURL { get; set; }
            public string Language { get; set; }
            public bool Debug { get; set; }
            /// <summary>
            /// Keeping the callback delegates here, and WarningHandler below, keeps them reachable
            /// after the native call returns. The garbage collector therefore does not reclaim a
            /// delegate that native code may still invoke.
            /// </summary>
            public ErrorHandler Err { get; set; }

            // mount に渡した引数
            public string MountPoint { get; set; }
            public string CorpId { get; set; }
            public string UserId { get; set; }
            public string Password { get; set; }
            public MountType MountType { get; set; }
            public bool Blocking { get; set; }

            public string JsessionId { get; set; }
            public string ArrayId { get; set; }

            public string SslCertificatePath { get; set; }

            public string ProxyHost { get; set; }
            public int ProxyPort { get; set; }
            public int ProxyType { get; set; }
            public string ProxyUserName { get; set; }
            public string ProxyPassword { get; set; }

            public WarningHandler WarningHandler { get; set; }
        }
        /// <summary>
        /// One instance for the whole process; values persist until the next setter overwrites
        /// them.
        /// </summary>
        private static readonly ParamClass Params = new ParamClass();

        /// <summary>
        /// Default DllImport settings apply, so strings are marshaled as ANSI. Bool parameters are
        /// 1-byte values where U1 is given, and a 4-byte BOOL in yassfs_getAnnouncement.
        /// </summary>
        private class NativeMethods
        {
            [DllImport("yassfs.dll")] public static extern int yassfs_clearCache();
            [DllImport("yassfs.dll")] public static extern int yassfs_encryptBytes(byte[] dst, byte[] src, int len, byte[] key, byte[] iv);
            [DllImport("yassfs.dll")] public static extern int yassfs_decryptBytes(byte[] dst, byte[] src, int len, byte[] key);
            [DllImport("yassfs.dll")] public static extern int yassfs_getAnnouncement([MarshalAs(UnmanagedType.Bool)] bool force, StringBuilder announcement, out long modified);
            [DllImport("yassfs.dll")] public static extern int yassfs_getCacheUsage(out long usage);
            [DllImport("yassfs.dll")] public static extern int yassfs_getPKIInfo(byte[] corpId, byte[] userId, [MarshalAs(UnmanagedType.U1)] out bool requiredPassword);
            [DllImport("yassfs.dll")] public static extern IntPtr yassfs_getVersionString();
            [DllImport("yassfs.dll")] public static extern int yassfs_getSessionInfo(StringBuilder jsessionId, StringBuilder arrayId);
            [DllImport("yassfs.dll")] public static extern int yassfs_init(string baseURL, string language, [MarshalAs(UnmanagedType.U1)] bool debug, ErrorHandler err);
            [DllImport("yassfs.dll")] public static extern int yassfs_markReadCurrentAnnouncement();
            [DllImport("yassfs.dll")] public static extern int yassfs_mount(string mountPoint, string corpId, string userId, string password, int mountType, [MarshalAs(UnmanagedType.U1)] bool blocking);
            [DllImport("yassfs.dll")] public static extern int yassfs_onActivatedSessionWithOneTimePassword(string mountPoint, int mountType, [MarshalAs(UnmanagedType.U1)] bool blocking);
            [DllImport("yassfs.dll")] public static extern int yassfs_mountForSession(string mountPoint, string corpId, string userId, string jsessionId, string arrayId, int mountType, [MarshalAs(UnmanagedType.U1)] bool blocking);
            [DllImport("yassfs.dll")] public static extern int yassfs_setSslCertificatePath(string path);
            [DllImport("yassfs.dll")] public static extern int yassfs_clearSslCertificatePath();
            [DllImport("yassfs.dll")] public static extern int yassfs_setProxy(string host, int port, int type, string username, string password);
            [DllImport("yassfs.dll")] public static extern int yassfs_setRandomBytes(byte[] buf, uint nbytes);
            [DllImport("yassfs.dll")] public static extern int yassfs_setWarningHandler(WarningHandler warningHandler);
            [DllImport("yassfs.dll")] public static extern int yassfs_unmount();
        }

        /// <summary>
        /// Native code invokes these with the Cdecl convention and passes message as an ANSI C
        /// string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void ErrorHandler(int code, string message);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int WarningHandler(int code, string message);

        /// <summary>
        /// Sent to native code as its int value: 0, 16 or 32.
        /// </summary>
        public enum MountType
        {
            DISK      = 0,         // ディスクとしてマウント
            NETWORK   = (1 <<  4), // ネットワークドライブとしてマウント
            REMOVABLE = (1 <<  5)  // リムーバブルディスクとしてマウント
        }

        /// <summary>ローカルファイルのキャッシュを削除する</summary>
        public static int ClearCache()
        {
            int status = NativeMethods.yassfs_clearCache();
            Logs.D.WriteLine($"yassfs_clearCache: status={status}");
            return status;
        }

		/// <summary>バイト列を暗号化する</summary>
		/// <param name="dst">暗号化したバイト列を格納する変数</param>
		/// <param name="src">暗号化したいバイト列</param>
		/// <param name="key">暗号化に使用する共通鍵</param>
		/// <param name="iv">暗号化に使用する初期ベクトル</param>
		/// <returns>成功したら暗号化したバイト数, 失敗したら負の値</returns>
		public static int EncryptBytes(out byte[] dst, byte[] src, byte[] key, byte[] iv)
        {
            Logs.D.WriteLine($"yassfs_encryptBytes()");
            // Null or empty input gives status 0 with dst null, which Encryption treats as
            // failure.
            if (src == null || src.Length == 0) { dst = null; return 0; }

            int len = src.Length;
            // Encrypted output can be larger than the input, to hold the IV and up to one block
            // (the IV's length) of padding, so this reserves at least IV length plus 33 bytes, or
            // input length plus twice the IV length plus 1.
            byte[] tmp = new byte[Math.Max(PASSWORD_SIZE + iv.Length + 1, len + 2 * iv.Length + 1)];
            // For a 10-byte input and a 16-byte IV the buffer is max(32 + 16 + 1, 10 + 32 + 1) =
            // max(49, 43) = 49 bytes.
            int status = NativeMethods.yassfs_encryptBytes(tmp, src, len, key, iv);
            if (status < 0) { dst = null; return status; }
            // Only the status-many bytes written by native code are copied out, so dst has exactly
            // the ciphertext length.
            byte[] res = new byte[status];
            Array.Copy(tmp, res, status);
            dst = res;
			Logs.D.WriteLine($"yassfs_encryptBytes: len={status}");
			return status;
        }

		/// <summary>バイト列を復号化する</summary>
		/// <param name="dst">復号化したバイト列を格納する変数</param>
		/// <param name="src">復号化したいバイト列</param>
		/// <param name="key">復号化に使用する共通鍵</param>
		/// <returns>成功したら復号化したバイト数, 失敗したら負の値</returns>
		public static int DecryptBytes(out byte[] dst, byte[] src, in byte[] key)
        {
            Logs.D.WriteLine($"yassfs_decryptBytes()");
            // Same empty-input rule as EncryptBytes: status 0 and dst null.
            if (src == null || src.Length == 0) { dst = null; return 0; }

            int len = src.Length;
            // No IV is passed here. The buffer is the input length plus one, but at least 33, e.g.
            // 64 input bytes give 65.
            byte[] tmp = new byte[Math.Max(PASSWORD_SIZE + 1, len + 1)];
            int status = NativeMethods.yassfs_decryptBytes(tmp, src, len, key);
            if (status < 0) { dst = null; return status; }
            byte[] res = new byte[status];
            Array.Copy(tmp, res, status);
            dst = res;
			Logs.D.WriteLine($"yassfs_decryptBytes: len={status}");
			return status;
        }

		/// <summary>お知らせ表示のためのお知らせ情報を取得する</summary>
		/// <param name="force">キャッシュの有効期限切れでなくても取得する</param>
		/// <param name="announcement">お知らせ内容を格納する変数</param>
		/// <param name="modified">お知らせ更新日付を格納する変数</param>
		/// <returns>成功したら 0, 失敗したら -1</returns>
		public static int GetAnnouncement(bool force, out string announcement, out long modified)
        {
			// The capacity is the room native code gets for the text; ToString is read regardless
			// of the returned status.
			StringBuilder content = new StringBuilder(8001);
            int status = NativeMethods.yassfs_getAnnouncement(force, content, out modified);
            announcement = content.ToString();
			Logs.D.WriteLine($"yassfs_getAnnouncement: status={status}, modified={modified}");
			return status;
        }

        /// <summary>ローカルファイルのキャッシュサイズを調べる</summary>
        /// <param name="usage">使用バイト数を格納する変数</param>
        /// <returns>成功したら 0, 失敗したら -1</returns>
        public static int GetCacheUsage(out long usage)
        {
			int status = NativeMethods.yassfs_getCacheUsage(out usage);
			Logs.D.WriteLine($"yassfs_getCacheUsage: status={status}");
			return status;
        }

        /// <summary>オプション項目を取得する</summary>
        /// <param name="corpId">企業 ID を格納する変数</param>
        /// <param name="userId">ユーザ ID を格納する変数</param>
        /// <param name="requiredPassword">「認証情報を記憶する」ボタンで登録する際に ID,パスワードが必要かを格納する変数</param>
        /// <returns>成功したら 0, 失敗したら -1</returns>
        public static int GetPKIInfo(out string corpId, out string userId, out bool requiredPassword)
        {
			// These are fixed-size byte buffers. Each string ends at the native terminator.
			byte[] corpIdBuf = new byte[330];
			byte[] userIdBuf = new byte[1290];
			// requiredPassword is marshaled as a 1-byte bool.
			int status = NativeMethods.yassfs_getPKIInfo(corpIdBuf, userIdBuf, out requiredPassword);
            // The whole buffer is decoded as Shift_JIS and cut at the first NUL, which drops the
            // unused zero tail. This also runs when status reports failure, so an untouched buffer
            // gives an empty string.
            corpId = new string(Encoding.GetEncoding("Shift_JIS").GetChars(corpIdBuf)).Split('\0')[0];
            userId = new string(Encoding.GetEncoding("Shift_JIS").GetChars(userIdBuf)).Split('\0')[0];
			Logs.D.WriteLine($"yassfs_getPKIInfo: status={status}");
			return status;
        }
        
        /// <summary>セッション情報を取得する</summary>
        /// <param name="jsessionId">jsessionid を格納する変数</param>
        /// <param name="arrayId">arrayid を格納する変数</param>
        /// <returns>成功したら 0, 失敗したら -1</returns>
        public static int GetSessionInfo(out string jsessionId, out string arrayId)
        {
            // 256-character buffers for the two ids; both are read back regardless of status.
            StringBuilder jsessionIdBuf = new StringBuilder(256);
            StringBuilder arrayIdBuf = new StringBuilder(256);
            int status = NativeMethods.yassfs_getSessionInfo(jsessionIdBuf, arrayIdBuf);
            jsessionId = jsessionIdBuf.ToString();
            arrayId = arrayIdBuf.ToString();
			Logs.D.WriteLine($"yassfs_getSessionInfo: status={status}");
            // arrayid is logged as is, jsessionid only in its Masked() form.
            Logs.D.WriteLine("arrayid=" + arrayId);
            Logs.D.WriteLine("jsessionid=" + jsessionId?.Masked());
            return status;
        }

		/// <summary>利用している yassfs.dll のバージョン情報を取得する</summary>
		/// <returns>"x.y.z (commit at ...)" のような文字列</returns>
		public static string GetVersionString()
        {
            // PtrToStringAnsi copies the ANSI text into a new managed string; the native pointer
            // itself is not released here.
            return Marshal.PtrToStringAnsi(NativeMethods.yassfs_getVersionString());
        }

        /// <summary>ライブラリを初期化する</summary>
        /// <param name="baseURL">remote.cgi の URL</param>
        /// <param name="language">"en" or "ja"</param>
        /// <param name="debug">true なら LOCALAPPDATA/yassfs/debug.log にログを出力する</param>
        /// <param name="err">エラーが発生した場合に呼ばれる callback</param>
        /// <returns>成功したら 0, 失敗したら -1</returns>
        public static int Init(string baseURL, string language, bool debug, ErrorHandler err)
        {
            // The settings are recorded before the native call, so Params holds them even if init
            // fails; the mount and setter methods below follow the same order.
            Params.BaseURL  = baseURL;
            Params.Language = language;
            Params.Debug    = debug;
            Params.Err      = err;
			Logs.D.WriteLine($"yassfs_init(baseURL={baseURL}, language={language}, debug={debug})");
            // err goes to native code as a function pointer and stays referenced through
            // Params.Err.
            int status = NativeMethods.yassfs_init(baseURL, language, debug, err);
            Logs.D.WriteLine($"yassfs_init: status={status}");
            return status;
        }

        /// <summary>現在日時のお知らせ情報を既読とマークする</summary>
        /// <returns>成功したら 0, 失敗したら -1</returns>
        public static int MarkReadCurrentAnnouncement()
        {
            int status = NativeMethods.yassfs_markReadCurrentAnnouncement();
            Logs.D.WriteLine($"yassfs_markReadCurrentAnnouncement: status={status}");
            return status;
        }

        /// <summary>マウントする</summary>
        /// <param name="mountPoint">Windows のマウント先フォルダ&ドライブレター</param>
        /// <param name="corpId">企業 ID</param>
        /// <param name="userId">ユーザ ID またはメールアドレス</param>
        /// <param name="password">パスワード</param>
        /// <param name="mountType">MountType</param>
        /// <param name="blocking">ブロッキングするかどうか</param>
        /// <returns>成功したら 0, 失敗したら -1</returns>
        public static int Mount(
            string    mountPoint,
            string    corpId,
            string    userId,
            string    password,
            MountType mountType = MountType.NETWORK,
            bool      blocking  = false
        )
        {
            Params.MountPoint = mountPoint;
            Params.CorpId     = corpId;
            Params.UserId     = userId;
            Params.Password   = password;
            Params.MountType  = mountType;
            Params.Blocking   = blocking;
			Logs.D.WriteLine($"yassfs_mount(mountPoint={mountPoint}, corpId={corpId}, userId={userId}, password={password?.Masked()}, mountType={mountType}, blocking={blocking})");
            // mountType is sent as its int value, e.g. NETWORK as 16, and the password appears in
            // the log only masked.
            int status = NativeMethods.yassfs_mount(mountPoint, corpId, userId, password, (int)mountType, blocking);
            Logs.D.WriteLine($"yassfs_mount: status={status}");
            return status;
        }

		/// <summary>OTP によって activated となったセッションでマウントする</summary>
		/// <param name="mountPoint">Windows のマウント先フォルダ&ドライブレター</param>
		/// <param name="mountType">MountType</param>
		/// <param name="blocking">ブロッキングするかどうか</param>
		/// <returns>成功したら 0, 失敗したら -1</returns>
		public static int OnActivatedSessionWithOneTimePassword(
            string    mountPoint,
            MountType mountType = MountType.NETWORK,
            bool      blocking  = false)
        {
            // Only the mount point, type and blocking flag are recorded. CorpId, UserId and the
            // other fields keep whatever an earlier Mount or MountForSession stored.
            Params.MountPoint = mountPoint;
            Params.MountType  = mountType;
            Params.Blocking   = blocking;
			Logs.D.WriteLine($"yassfs_onActivatedSessionWithOneTimePassword(mountPoint={mountPoint}, mountType={mountType}, blocking={blocking})");
			int status = NativeMethods.yassfs_onActivatedSessionWithOneTimePassword(mountPoint, (int)mountType, blocking);
			Logs.D.WriteLine($"yassfs_onActivatedSessionWithOneTimePassword: status={status}");
			return status;
        }

		/// <summary>ユーザ ID とパスワードを使わず、認証済みのセッションでマウントする</summary>
		/// <param name="mountPoint">Windows のマウント先フォルダ&ドライブレター</param>
		/// <param name="corpId">企業 ID</param>
		/// <param name="userId">ユーザ ID またはメールアドレス</param>
		/// <param name="jsessionId">セッション ID</param>
		/// <param name="arrayId">アレイ ID</param>
		/// <param name="mountType">MountType</param>
		/// <param name="blocking">ブロッキングするかどうか</param>
		/// <returns>成功したら 0, 失敗したら -1</returns>
		public static int MountForSession(
            string    mountPoint,
            string    corpId,
            string    userId,
            string    jsessionId,
            string    arrayId,
            MountType mountType = MountType.NETWORK,
            bool      blocking  = false)
        {
            // Records jsessionid and arrayid with the ids but no password, so Params.Password
            // keeps any value from an earlier Mount.
            Params.MountPoint = mountPoint;
            Params.CorpId     = corpId;
            Params.UserId     = userId;
            Params.JsessionId = jsessionId;
            Params.ArrayId    = arrayId;
            Params.MountType  = mountType;
            Params.Blocking   = blocking;
			Logs.D.WriteLine($"yassfs_mountForSession(mountPoint={mountPoint}, corpId={corpId}, userId={userId}, jsessionid={jsessionId?.Masked()}, arrayId={arrayId}, mountType={mountType}, blocking={blocking})");
			int status = NativeMethods.yassfs_mountForSession(mountPoint, corpId, userId, jsessionId, arrayId, (int)mountType, blocking);
			Logs.D.WriteLine($"yassfs_mountForSession: status={status}");
			return status;
        }

		/// <summary>ローカルのディスクにある SSL 証明書ファイルを指定する</summary>
		/// <param name="path">SSL証明書ファイルのパス</param>
		/// <returns>成功したら 0, 失敗したら -1</returns>
		public static int SetSslCertificatePath(string path)
        {
            // The path is logged in full before the native call.
            Params.SslCertificatePath = path;
            Logs.D.WriteLine(path);
			int status = NativeMethods.yassfs_setSslCertificatePath(path);
			Logs.D.WriteLine($"yassfs_setSslCertificatePath: status={status}");
			return status;
        }

		/// <summary>ローカルのディスクにある SSL 証明書ファイルを解除する</summary>
		/// <returns>成功したら 0, 失敗したら -1</returns>
		public static int ClearSslCertificatePath()
        {
            // Clears the recorded path first, even if the native call then fails.
            Params.SslCertificatePath = null;
            int status = NativeMethods.yassfs_clearSslCertificatePath();
			Logs.D.WriteLine($"yassfs_clearSslCertificatePath: status={status}");
			return status;
        }

		/// <summary>プロキシ設定する</summary>
		/// <param name="host">プロキシホスト</param>
		/// <param name="port">プロキシポート</param>
		/// <param name="type">ProxyType</param>
		/// <param name="userName">プロキシユーザ名</param>
		/// <param name="password">プロキシパスワード</param>
		/// <returns>成功したら 0, 失敗したら -1</returns>
		public static int SetProxy(string host, int port, int type, string userName, string password)
        {
            Params.ProxyHost     = host;
            Params.ProxyPort     = port;
            Params.ProxyType     = type;
            Params.ProxyUserName = userName;
            Params.ProxyPassword = password;
			Logs.D.WriteLine($"yassfs_setProxy(host={host}, port={port}, type={type}, userName={userName}, password={password?.Masked()})");
			// A null host, user name or password is sent to native code as an empty string, while
			// Params keeps the null; type goes as a raw int.
			int status = NativeMethods.yassfs_setProxy(host ?? "", port, type, userName ?? "", password ?? "");
			Logs.D.WriteLine($"yassfs_setProxy: status={status}");
			return status;
        }

		/// <summary>暗号化に使用する IV を生成</summary>
		/// <param name="buf">取得した IV を格納する変数</param>
		/// <param name="nbytes">IV の長さ</param>
		/// <returns>成功したら 0, 失敗したら -1</returns>
		public static int SetRandomBytes(out byte[] buf, uint nbytes)
        {
            // Allocates exactly nbytes for native code to fill. buf is handed back regardless of
            // status, so only the return value shows whether it was filled.
            buf = new byte[(int)nbytes];
            int status = NativeMethods.yassfs_setRandomBytes(buf, nbytes);
			Logs.D.WriteLine($"yassfs_setRandomBytes: status={status}");
			return status;
        }

		/// <summary>証明書エラーで検証エラーが発生した際に呼び出されるコールバックを設定する</summary>
		/// <param name="warningHandler">コールバック</param>
		/// <returns>成功したら 0, 失敗したら -1</returns>
		public static int SetWarningHandler(WarningHandler warningHandler)
        {
            Params.WarningHandler = warningHandler;
            int status = NativeMethods.yassfs_setWarningHandler(warningHandler);
			Logs.D.WriteLine($"yassfs_setWarningHandler: status={status}");
			return status;
        }

        /// <summary>マウント解除する</summary>
        /// <returns>成功したら 0, 失敗したら -1</returns>
        public static int Unmount()
        {
            Logs.D.WriteLine($"yassfs_unmount()");
            int status = NativeMethods.yassfs_unmount();
            Logs.D.WriteLine($"yassfs_unmount: status={status}");
            return status;
        }
    }
}
