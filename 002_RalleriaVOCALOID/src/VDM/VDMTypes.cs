namespace Ralleria.VOCALOID.VDM
{
    // ※ DLLの ENUM_VDM_ERROR_CODE に連動
    /// <summary>
    /// VDMエラーのコード定義
    /// </summary>
    public enum VDMError
    {
        /// <summary>
        /// The numbers follow the native ENUM_VDM_ERROR_CODE. Keep each one fixed and add codes
        /// only as the native list adds them.
        /// </summary>
        None = 0,
        /// <summary>
        /// メモリ割り当てに失敗しました。
        /// </summary>
        OutOfMemory = 1,
        /// <summary>
        /// 音声解析ライブラリのモジュールを初期化できませんでした。
        /// </summary>
        FailedToLoadModule = 2,
        /// <summary>
        /// 音声解析ライブラリのモジュールにエクスポートされたシンボルがありません。
        /// </summary>
        ExportedSymbolNotFound = 3,
        /// <summary>
        /// 指定されたアプリケーションIDが登録されていません。
        /// </summary>
        InvalidAppID = 4,
        /// <summary>
        /// アプリケーションIDは、既に登録済みです。
        /// </summary>
        DuplicatedAppID = 5,
        /// <summary>
        /// 設定の初期化に失敗しました。
        /// </summary>
        FailedToInitSetting = 6,
        /// <summary>
        /// システムの設定ファイルのオープンに失敗しました。
        /// </summary>
        FailedToOpenSystemSetting = 7,
        /// <summary>
        /// データベースのキーが見つかりません。
        /// </summary>
        DatabaseKeyNotFound = 8,
        /// <summary>
        /// コンポーネントIDが不正です。
        /// </summary>
        InvalidComponent = 9,
        /// <summary>
        /// コンポーネントがインストールされていません。
        /// </summary>
        UninstalledComponent = 10,
        /// <summary>
        /// コンポーネントIDが不正です。
        /// </summary>
        InvalidCompID = 11,
        /// <summary>
        /// 歌声ライブラリが見つかりません。
        /// </summary>
        VoiceBankNotFound = 12,
        /// <summary>
        /// 表現ライブラリのDBのパスを取得できません。
        /// </summary>
        ExpDBPathNotFound = 13,
        /// <summary>
        /// ビブラートテンプレートの種類が不正です。
        /// </summary>
        InvalidVibratoTemplateType = 14,
        /// <summary>
        /// アクティベーション情報が見つかりません
        /// </summary>
        ActivationInfoNotFound = 15,
        /// <summary>
        /// データベースのDvqmキーが見つかりません。
        /// </summary>
        DvqmKeyNotFound = 16,
        /// <summary>
        /// Dvqmのインデックスファイルが見つかりません
        /// </summary>
        DvqmIndexFileNotFound = 17,
        /// <summary>
        /// 不正な多言語対応コードです。
        /// </summary>
        InvalidMultilingualCode = 18,
        /// <summary>
        /// 歌声ライブラリが未対応のバージョンです。
        /// </summary>
        NotAvailableComponent = 19
    }

    public enum VDMVibratoEventType
    {
        /// <summary>
        /// Depth is 0 and Rate is 1, set explicitly so the values survive reordering.
        /// </summary>
        Depth = 0,
        Rate = 1
    }
}
