using System;
using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.Media
{
  /// <summary>
  /// 一覧に関するビューの再描画方法を定義します。
  /// </summary>
  /// <param name="sender">通知する対象です。</param>
  /// <param name="typeFlags">再描画の対象範囲です。</param>
  /// <param name="observer">オブザーバーから通知されたデータです。</param>
  /// <param name="addition">追加のデータです。</param>
  public delegate void UpdateViewCallback(
    Object sender,
    UpdateViewTypeFlag typeFlags,
    UpdateObserverNotifyEventArgs observer = null,
    object addition = null
  );

  /// <summary>
  /// タグのタイプを指定します。
  /// </summary>
  /// <remarks>
  /// リソースパスと連動しているので順番を入替えないでください
  /// </remarks>
  public enum TagType
  {
    /// <summary>
    /// SingerGroupタグ、SingerGroupフォルダに対応づけられています。
    /// </summary>
    kSingerGroup = 0,
    /// <summary>
    /// Vendorタグ、Vendorフォルダに対応づけられています。
    /// </summary>
    kVendor,
    /// <summary>
    /// Languageタグ、Languageフォルダに対応づけられています。
    /// </summary>
    kLanguage,
    /// <summary>
    /// Typeタグ、Typeフォルダに対応づけられています。
    /// </summary>
    kType,
    /// <summary>
    /// Genreタグ、Genreフォルダに対応づけられています。
    /// </summary>
    kGenre,
  }

}
