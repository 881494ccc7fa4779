/*
 * Wraps a native style library through P/Invoke, with every call going to VSStyleDLL.DLLNAME.
 * StyleCreationResult and StyleManager each hold a raw handle, and each property read calls native
 * code again, turning UTF-16 string pointers and size_t counts into managed values.
 * StyleManagerIF.CreateStyleManager builds the native manager and hands back the wrapper only when
 * the reported error is None. The manager then reads styles, counts them, and fetches styles or
 * creation results by index, wrapping the handles it gets. StyleManager frees its handle through
 * Dispose or its finalizer, while StyleCreationResult never frees the handle it wraps. The static
 * FilteredStyleList and SortStyle methods work on managed lists alone and need no manager.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading.Channels;
using System.Globalization;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VSStyle
{
    #region StyleCreationResult

    /// <summary>
    /// A view over one native creation-result node: it keeps a non-zero handle and asks native code
    /// for each value on every read, so results reflect the native object at that moment; no method
    /// here releases the handle.
    /// </summary>
    public class StyleCreationResult
    {
        /// <summary>
        /// Yields the following node's handle, or zero at the end of the chain; Next turns zero
        /// into null.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleCreationResult_next),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleCreationResult_next(
            nint creationResultHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleCreationResult_prev),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleCreationResult_prev(
            nint creationResultHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleCreationResult_error),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSStyleError StyleCreationResult_error(
            nint creationResultHandle);

        /// <summary>
        /// Yields a pointer to a null-terminated UTF-16 string; Marshal.PtrToStringUni copies the
        /// text into a managed string and the pointer is never freed here.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleCreationResult_filePath),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleCreationResult_filePath(
            nint creationResultHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleCreationResult_id),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleCreationResult_id(
            nint creationResultHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleCreationResult_type),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSStyleType StyleCreationResult_type(
            nint creationResultHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleCreationResult_jsonPath),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleCreationResult_jsonPath(
            nint creationResultHandle);

        [DllImport(VSStyleDLL.DLLNAME,
            EntryPoint = nameof(StyleCreationResult_parseError),
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSStyleJsonParseError StyleCreationResult_parseError(
            nint creationResultHandle);

        /// <summary>
        /// Returns a native size_t; ParseErrorOffset widens it to UInt64 through
        /// Interop.ValidCountFromUIntPtr.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleCreationResult_parseErrorOffset),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint StyleCreationResult_parseErrorOffset(
            nint creationResultHandle);

        /// <summary>
        /// explicitオペレータでオブジェクトから値を取り出す。
        /// </summary>
        /// <param name="obj">StyleCreationResult</param>
        public static explicit operator nint(StyleCreationResult? obj)
        {
            // A null wrapper converts to nint.Zero instead of throwing.
            return obj?.CppObjPtr ?? nint.Zero;
        }

        /// <summary>
        /// Set by a constructor; the protected setter lets derived wrappers assign it too.
        /// </summary>
        protected nint CppObjPtr { get; set; } = nint.Zero;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pStyleCreationResult">アンマネージのStyleCreationResultオブジェクトへのハンドル</param>
        internal StyleCreationResult(nint pStyleCreationResult)
        {
            // Because a zero handle throws here, StyleManager.SystemStyleCreationResult and
            // UserStyleCreationResult raise ArgumentException, rather than returning null,
            // whenever the native lookup yields zero.
            if (pStyleCreationResult == nint.Zero) {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            CppObjPtr = pStyleCreationResult;
        }

        /// <summary>
        /// 別のStyleCreationResultのコピーコンストラクタ
        /// </summary>
        /// <param name="styleCreationResult">StyleCreationResultオブジェクト</param>
        protected StyleCreationResult(StyleCreationResult? styleCreationResult)
        {
            if (styleCreationResult == null) {
                throw new ArgumentNullException(nameof(styleCreationResult), "オブジェクトがnull");
            }
            // The copy shares the same native handle, so both wrappers read the same native
            // object.
            CppObjPtr = styleCreationResult.CppObjPtr;
        }

        /// <summary>
        /// 次のStyleCretionResultを返す
        /// </summary>
        /// <value>StyleCretionResulのオブジェクト | なければnull</value>
        public StyleCreationResult? Next
        {
            get
            {
                // Each read builds a fresh wrapper, so two reads of Next hold equal handles but
                // are different objects; compare handles through the nint conversion, not
                // references.
                var p = StyleCreationResult_next(CppObjPtr);
                return (p != nint.Zero) ? new StyleCreationResult(p) : null;
            }
        }

        /// <summary>
        /// 前のStyleCretionResultを返す
        /// </summary>
        /// <value>StyleCretionResulのオブジェクト | なければnull</value>
        public StyleCreationResult? Prev
        {
            get
            {
                var p = StyleCreationResult_prev(CppObjPtr);
                return (p != nint.Zero) ? new StyleCreationResult(p) : null;
            }
        }

        /// <summary>
        /// エラーを返す
        /// </summary>
        /// <value>VSStyleError</value>
        public VSStyleError Error
        {
            get { return StyleCreationResult_error(CppObjPtr); }
        }

        /// <summary>
        /// Style.jsonへのファイルパスを返す
        /// </summary>
        /// <value>ファイルパス</value>
        public string FilePath
        {
            // PtrToStringUni gives null for a zero pointer, which becomes an empty string, so a
            // missing path and an empty one look the same.
            get { return Marshal.PtrToStringUni(StyleCreationResult_filePath(CppObjPtr)) ?? string.Empty; }
        }

        /// <summary>
        /// ユニークIDを返す
        /// </summary>
        /// <value>String</value>
        public string Id
        {
            get { return Marshal.PtrToStringUni(StyleCreationResult_id(CppObjPtr)) ?? string.Empty; }
        }

        /// <summary>
        /// システムスタイルかユーザスタイルかを返す
        /// </summary>
        /// <value></value>
        public VSStyleType Type
        {
            get { return StyleCreationResult_type(CppObjPtr); }
        }

        /// <summary>
        /// スタイルのjsonのフルパスを文字列で返す
        /// </summary>
        /// <value>jsonのフルパス</value>
        public string JsonPath
        {
            get { return Marshal.PtrToStringUni(StyleCreationResult_jsonPath(CppObjPtr)) ?? string.Empty; }
        }

        public VSStyleJsonParseError ParseError
        {
            get { return StyleCreationResult_parseError(CppObjPtr); }
        }

        public UInt64 ParseErrorOffset
        {
            // The native size_t goes through Interop.ValidCountFromUIntPtr instead of a plain
            // cast.
            get { return Interop.ValidCountFromUIntPtr(StyleCreationResult_parseErrorOffset(CppObjPtr)); }
        }


    }

    #endregion


    #region StyleManager

    /// <summary>
    /// Owns one native manager handle, released once by Dispose or the finalizer. Its properties
    /// and index methods call native code on each access and return wrappers built around handles
    /// obtained from this manager.
    /// </summary>
    public class StyleManager : IDisposable
    {
        /// <summary>
        /// Ensures the native destroy call runs at most once, even when Dispose is called
        /// repeatedly or the finalizer runs after an earlier Dispose.
        /// </summary>
        private bool disposed = false;

        #region DLLImports

        /// <summary>
        /// MarshalAs U1 because the native function returns a one-byte bool; default bool
        /// marshaling would read a four-byte Win32 BOOL.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_destroy),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StyleManager_destroy(
            nint styleManagerHandle);

        /// <summary>
        /// String getters follow the same pattern as StyleCreationResult: a UTF-16 pointer copied
        /// by PtrToStringUni, with zero becoming an empty string.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_appID),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleManager_appID(
            nint styleManagerHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_systemStyleDirPath),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleManager_systemStyleDirPath(
            nint styleManagerHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_readSystemStyles),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSStyleError StyleManager_readSystemStyles(
            nint styleManagerHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_numSystemStyleCreationResult),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint StyleManager_numSystemStyleCreationResult(
            nint styleManagerHandle);

        /// <summary>
        /// The index is a native size_t; the managed callers cast their UInt64 index to nuint.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_systemStyleCreationResult),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleManager_systemStyleCreationResult(
            nint styleManagerHandle,
            nuint size_t_index);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_numSystemStyle),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint StyleManager_numSystemStyle(
            nint styleManagerHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_systemStyle),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleManager_systemStyle(
            nint styleManagerHandle,
            nuint size_t_index);

        /// <summary>
        /// One-byte bool return, as with StyleManager_destroy.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_hasSystemStyle),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StyleManager_hasSystemStyle(
            nint styleManagerHandle,
            nint systemStyleHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_userStyleDirPath),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleManager_userStyleDirPath(
            nint styleManagerHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_readUserStyles),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSStyleError StyleManager_readUserStyles(
            nint styleManagerHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_numUserStyleCreationResult),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint StyleManager_numUserStyleCreationResult(
            nint styleManagerHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_userStyleCreationResult),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleManager_userStyleCreationResult(
            nint styleManagerHandle,
            nuint size_t_index);
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_numUserStyle),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint StyleManager_numUserStyle(
            nint styleManagerHandle);
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_userStyle),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleManager_userStyle(
            nint styleManagerHandle,
            nuint size_t_index);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_hasUserStyle),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StyleManager_hasUserStyle(
            nint styleManagerHandle,
            nint userStyleHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_createMutableStyle),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint StyleManager_createMutableStyle(
            nint styleManagerHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(StyleManager_hasMutableStyle),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StyleManager_hasMutableStyle(
            nint styleManagerHandle,
            nint mutableStyleHandle);

        #endregion
        #region SDKクラスオブジェクト取得用プロパティと取得時に使用するコンストラクタ
        /// <summary>
        /// Native manager handle; zero when the wrapper was built from a zero pointer or after
        /// Dispose.
        /// </summary>
        protected IntPtr CppObjPtr { get; private set; }

        public static explicit operator nint(StyleManager? obj)
        {
            return obj?.CppObjPtr ?? nint.Zero;
        }

        /// <summary>
        /// 内部生成オブジェクトのみが使用するコンストラクタ
        /// </summary>
        /// <param name="pManager"></param>
        internal StyleManager(nint pManager)
        {
            // Unlike StyleCreationResult, a zero pointer is not rejected: the object is still
            // built with a zero handle, and CreateStyleManager decides by the error code whether
            // to return it.
            if (pManager == nint.Zero)
            {
                return;
            }

            CppObjPtr = pManager;
        }
        #endregion
        #region アンマネージオブジェクトの破棄メソッド
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~StyleManager()
        {
            //後始末
            Dispose(false);
        }

        /// <summary>
        /// アンマネージとマネージのディスポーザブルなオブジェクトの開放処理を行う
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is suppressed; it would find disposed
            // already true and do nothing.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is never consulted: there are no managed members to release, so both
        /// paths only free the native handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                //アンマネージオブジェクトの開放処理
                if (this.CppObjPtr != nint.Zero)
                {
                    // The bool result of destroy is ignored; the handle is cleared either way, so
                    // later reads pass zero instead of the freed pointer.
                    StyleManager_destroy(this.CppObjPtr);
                    this.CppObjPtr = nint.Zero;
                }
                disposed = true;
            }
        }
        #endregion

        #region プロパティ
        public string AppID
        {
            get { return Marshal.PtrToStringUni(StyleManager_appID(CppObjPtr)) ?? string.Empty; }
        }

        public string SystemStyleDirPath
        {
            get { return Marshal.PtrToStringUni(StyleManager_systemStyleDirPath(CppObjPtr)) ?? string.Empty; }
        }

        /// <summary>
        /// Counts are fetched from native code on each read, so loops that use them as bounds, such
        /// as PlainStyle and AllStylesEnumerator, query again on every iteration.
        /// </summary>
        public UInt64 NumSystemStyleCreationResult
        {
            get
            { return Interop.ValidCountFromUIntPtr(StyleManager_numSystemStyleCreationResult(CppObjPtr)); }
        }

        public UInt64 NumSystemStyle
        {
            get
            { return Interop.ValidCountFromUIntPtr(StyleManager_numSystemStyle(CppObjPtr)); }
        }

        public string UserStyleDirPath
        {
            get { return Marshal.PtrToStringUni(StyleManager_userStyleDirPath(CppObjPtr)) ?? string.Empty; }
        }

        public UInt64 NumUserStyleCreationResult
        {
            get
            { return Interop.ValidCountFromUIntPtr(StyleManager_numUserStyleCreationResult(CppObjPtr)); }
        }

        public UInt64 NumUserStyle
        {
            get
            { return Interop.ValidCountFromUIntPtr(StyleManager_numUserStyle(CppObjPtr)); }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// The native result is wrapped without checking for zero, so a zero handle throws
        /// ArgumentException from the StyleCreationResult constructor and the nullable return is
        /// never null here.
        /// </summary>
        public StyleCreationResult? SystemStyleCreationResult(UInt64 index)
        {
            return new StyleCreationResult(StyleManager_systemStyleCreationResult(CppObjPtr, (nuint)index));
        }

        /// <summary>
        /// Failure is reported only through the returned VSStyleError; nothing is thrown.
        /// </summary>
        public VSStyleError ReadSystemStyles()
        {
            return StyleManager_readSystemStyles(CppObjPtr);
        }

        /// <summary>
        /// The raw handle goes to the SystemStyle constructor unchecked.
        /// </summary>
        public SystemStyle? SystemStyle(UInt64 index)
        {
            return new SystemStyle(StyleManager_systemStyle(CppObjPtr, (nuint)index));
        }

        public bool HasSystemStyle(SystemStyle systemStyle)
        {
            // The style's explicit nint conversion supplies its handle for the native lookup.
            return StyleManager_hasSystemStyle(CppObjPtr, (nint)systemStyle);
        }


        public VSStyleError ReadUserStyles()
        {
            return StyleManager_readUserStyles(CppObjPtr);
        }

        public StyleCreationResult? UserStyleCreationResult(UInt64 index)
        {
            return new StyleCreationResult(StyleManager_userStyleCreationResult(CppObjPtr, (nuint)index));
        }

        public UserStyle? UserStyle(UInt64 index)
        {
            return new UserStyle(StyleManager_userStyle(CppObjPtr, (nuint)index));
        }

        public bool HasUserStyle(UserStyle userStyle)
        {
            return StyleManager_hasUserStyle(CppObjPtr, (nint)userStyle);
        }

        /// <summary>
        /// Unlike the index getters, the return type is not nullable, and the native handle is
        /// passed to the MutableStyle constructor as is.
        /// </summary>
        public MutableStyle CreateMutableStyle()
        {
            return new MutableStyle(StyleManager_createMutableStyle(CppObjPtr));
        }

        public bool HasMutableStyle(MutableStyle mutableStyle)
        {
            return StyleManager_hasMutableStyle(CppObjPtr, (nint)mutableStyle);
        }

        /// <summary>
        /// Scans system styles in index order and returns the first whose Id equals the fixed
        /// identifier string, compared ordinally. The scan ends with null as soon as a wrapper is
        /// null or a style before the match has a null or empty Name. Example: with styles A
        /// (named, other Id), B (empty name), C (matching Id), B is reached first, so the result is
        /// null. No match, or zero system styles, also gives null.
        /// </summary>
        public Style? PlainStyle
        {
            get
            {
                for (UInt64 i = 0; i < NumSystemStyle; ++i)
                {
                    SystemStyle? system_style = SystemStyle(i);
                    if (system_style == null)
                    {
                        return null;
                    }
                    string? tmp_name = system_style.Name;
                    if (string.IsNullOrEmpty(tmp_name))
                    {
                        return null;
                    }
                    if (system_style.Id.Equals("0c29827a-4289-495d-94d2-e23602d346c6", StringComparison.Ordinal))
                    {
                        return system_style;
                    }
                }
                return null;
            }
        }

        public List<Style> AllStyles
        {
            // Materializes the enumerator into a new list on every read.
            get { return AllStylesEnumerator.ToList(); }
        }

        public IEnumerable<Style> AllStylesEnumerator
        {
            // A lazy iterator: native calls run only as the caller enumerates, system styles first
            // and then user styles, each in index order, skipping null wrappers. If the manager is
            // disposed mid-enumeration, later calls pass a zero handle.
            get {
                for (UInt64 i = 0; i < NumSystemStyle; ++i) {
                    SystemStyle? system_style = SystemStyle(i);
                    if (system_style != null) {
                        yield return system_style;
                    }
                }
                for (UInt64 i = 0; i < NumUserStyle; ++i) {
                    UserStyle? system_style = UserStyle(i);
                    if (system_style != null) {
                        yield return system_style;
                    }
                }
            }
        }

        #endregion

        #region 追加メソッド\
        /// <summary>
        /// スタイル検索
        /// </summary>
        /// <param name="searchWord"></param>
        /// <param name="subGenreTags"></param>
        /// <param name="colorTags"></param>
        /// <returns></returns>
        public static List<Style> FilteredStyleList(
            IEnumerable<Style>? allStyles,
            string? searchWord,
            List<string>? subGenreTags,
            List<string>? colorTags)
        {
            // Keeps a style only if it passes three filters in turn: every search word is a
            // substring of its lowercased Name, at least one sub-genre equals one of subGenreTags,
            // and at least one color equals one of colorTags. A null argument or an empty tag list
            // turns that filter off, a null allStyles yields an empty list, and input order is
            // kept.
            string[]? searchWords = null;
            if (!string.IsNullOrEmpty(searchWord)) {
                // Lowercases with the invariant culture, turns each full-width space into an ASCII
                // space, trims, then splits on single spaces. Example: "Rock  Pop" gives ["rock",
                // "", "pop"], and the empty entry matches every name because Contains with an
                // empty string is true. An all-space input trims to "" and splits to [""].
                searchWords = searchWord.ToLower(CultureInfo.InvariantCulture).Replace("　", " ", StringComparison.InvariantCulture).Trim().Split(' ');
            }
            var styleArray = new List<Style>();
            if (allStyles is not null) {
                foreach (var style in allStyles) {
                    bool add = true;

                    // SearchWord
                    if (add && searchWords is not null) {
                        // A style with a null or empty Name skips the word filter and stays in,
                        // and so does every style when the first word is empty, as with the
                        // all-space input.
                        if (!string.IsNullOrEmpty(style.Name) && searchWords.Length >= 1 && !string.IsNullOrEmpty(searchWords[0])) {
                            var lowerName = style.Name.ToLower(CultureInfo.InvariantCulture);
                            // Words are combined with AND, and matching is by substring: "ro" and
                            // "pop" together keep a style named "Pop Rock".
                            add = searchWords.All(word => lowerName.Contains(word, StringComparison.InvariantCulture));
                        }
                    }

                    //SubGenreTags
                    if (add && subGenreTags is not null) {
                        // An empty list leaves add true, so no tags means no sub-genre filtering.
                        if (subGenreTags.Count > 0) {
                            add = false;
                            // Tags are combined with OR: any tag equal to any sub-genre sets add.
                            // The comparison is ordinal and case-sensitive, and the break leaves
                            // only the inner loop, so the remaining tags are still scanned without
                            // changing the result.
                            foreach (var subGenre in subGenreTags) {
                                for (UInt64 i = 0; i < style.NumSubGenre; i++) {
                                    var tmpSubGenre = style.SubGenre(i);
                                    if (!string.IsNullOrEmpty(tmpSubGenre) && tmpSubGenre == subGenre) {
                                        add = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Same OR rule as for sub-genres, with ordinal, case-sensitive equality,
                    // applied only to styles that passed the earlier filters.
                    if (add && colorTags is not null) {
                        if (colorTags.Count > 0) {
                            add = false;
                            foreach (var color in colorTags) {
                                for (UInt64 i = 0; i < style.NumColor; i++) {
                                    var tmpColor = style.Color(i);
                                    if (!string.IsNullOrEmpty(tmpColor) && tmpColor == color) {
                                        add = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (add) {
                        styleArray.Add(style);
                    }
                }
            }
            return styleArray;
        }
        #endregion

        #region ソートメソッド
        /// <summary>
        /// Name昇順/降順にソートする
        /// </summary>
        /// <param name="styles"></param>
        /// <param name="isAscendingSort">昇順ならTrue/降順ならFalse</param>
        /// <returns></returns>
        public static List<Style> SortStyle(List<Style> styles, bool isAscendingSort)
        {
            // A null or empty input gives a new empty list, never null.
            if (styles == null || styles.Count == 0) {
                return new List<Style>();
            }
            // The key is DirtyStyle's own Name when the element is a DirtyStyle, otherwise
            // Style.Name. OrderBy uses the default culture-sensitive string comparer and is
            // stable, so equal names keep their input order, and the input list is not reordered.
            return isAscendingSort ?
                    new List<Style>(styles.OrderBy(style =>(style as DirtyStyle)?.Name ?? style.Name).ToList()) :
                    new List<Style>(styles.OrderByDescending(style => (style as DirtyStyle)?.Name ?? style.Name).ToList());
        }

        /// <summary>
        /// Copies the collection to a list first, so null and empty both give a new empty
        /// collection. The key and comparer match the list overload, and the result is a new
        /// collection, leaving the caller's collection unchanged and raising no change events on
        /// it.
        /// </summary>
        public static ObservableCollection<Style> SortStyle(ObservableCollection<Style>? styles, bool isAscendingSort)
        {
            var tmpStyles = styles?.ToList();
            if (tmpStyles == null || tmpStyles.Count == 0) {
                return new ObservableCollection<Style>();
            }
            return new ObservableCollection<Style>(isAscendingSort ?
                                        new List<Style>(tmpStyles.OrderBy(style => (style as DirtyStyle)?.Name ?? style.Name).ToList()) :
                                        new List<Style>(tmpStyles.OrderByDescending(style => (style as DirtyStyle)?.Name ?? style.Name).ToList()));
        }
        #endregion

    }

    /// <summary>
    /// Entry points for creating a native style manager and for asking the native module about an
    /// existing manager's handle.
    /// </summary>
    public static class StyleManagerIF
    {
        /// <summary>
        /// Strings are marshaled as UTF-16 LPWStr, and each optional path array is followed by its
        /// length, which SizeParamIndex 4 and 6 point to.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(Module_createStyleManager),
                   CallingConvention = CallingConvention.Cdecl)]
        private static extern nint Module_createStyleManager(
            [In, MarshalAs(UnmanagedType.LPWStr)] string appID,
            [In, MarshalAs(UnmanagedType.LPWStr)] string systemPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string userPath,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 4)] string[]? additionalSystemPaths,
            int additionalSystemPathsSize,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 6)] string[]? additionalUserPaths,
            int additionalUserPathsSize,
            out VSStyleError result);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(Module_hasStyleManager),
                   CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Module_hasStyleManager(
            nint manager);

        // 補助作成StyleManagerオブジェクト
        public static StyleManager? CreateStyleManager(
            string appID,
            string systemPath,
            string userPath,
            string[]? additionalSystemPaths,
            string[]? additionalUserPaths,
            out VSStyleError result)
        {
            // Preset to Unknown so a failure code remains if the native call throws before writing
            // result.
            result = VSStyleError.Unknown;
            try {
                // A null path array is passed as null with a count of zero.
                var p = Module_createStyleManager(appID, systemPath, userPath,
                    additionalSystemPaths,
                    (additionalSystemPaths is not null) ? additionalSystemPaths.Length : 0,
                    additionalUserPaths,
                    (additionalUserPaths is not null) ? additionalUserPaths.Length : 0,
                    out result);
                // The wrapper is built even when creation failed, but it is returned only when
                // result is None; otherwise the caller gets null.
                var manager = new StyleManager(p);
                return (result != VSStyleError.None) ? null : manager;
            }
            catch {
                // Any exception, such as a missing DLL or entry point, gives null, with result
                // still holding the last value assigned to it.
                return null;
            }
        }

        public static bool HasStyleManager(
            StyleManager? manager)
        {
            // A null manager answers false without calling native code.
            if (manager is null) {
                return false;
            }
            return Module_hasStyleManager((nint)manager);
        }

    }
    #endregion
}
