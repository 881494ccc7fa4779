/*
 * Supplies fixed identifier strings for editor components and serial codes as static read-only
 * properties. The three reserved serial codes are also gathered into one read-only list.
 */
namespace Ralleria.VOCALOID.Identifier {
  public static class Component {
    public static string EditorId {
      get {
        return "EDITOR_ID_PLACEHOLDER";
      }
    }
    public static string EditorLiteId {
      get {
        return "EDITOR_LITE_ID_PLACEHOLDER";
      }
    }
    public static string EditorDrp {
      get {
        return "000060";
      }
    }
    public static string SharedDvqmId {
      get {
        return "SHARED_DVQM_ID_PLACEHOLDER";
      }
    }
    public static string ContentsDownloadSerialCode {
      get {
        return "CONTENTS_DOWNLOAD_SERIAL_CODE_PLACEHOLDER";
      }
    }
    public static string DefaultSerialCode {
      get {
        return "default";
      }
    }
    public static string SpliceSerialCode {
      get {
        return "splice";
      }
    }
    public static string BundleSerialCode {
      get {
        return "bundle";
      }
    }
    /// <summary>
    /// Filled once at type initialization from the three properties, in the order default, splice,
    /// bundle; it is exposed as IReadOnlyList but backed by an array.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlyList<string> excludeSerialCodes = new string[]{DefaultSerialCode, SpliceSerialCode, BundleSerialCode};
  }
}
