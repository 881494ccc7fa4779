/*
 * Creates a randomly named directory under the temp folder on construction and deletes it, with
 * everything inside, on Dispose. A using block therefore scopes the files to its lifetime.
 */
using System;
using System.IO;


namespace Ralleria.VOCALOID {

    #region Global 
    #endregion

    #region Template 
    /// <summary>
    /// テンポラリディレクトリ
    /// </summary>
    public sealed class TemporaryDirectory : IDisposable {
        public string Path { get; }
        public TemporaryDirectory() {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(Path);
        }
        public void Dispose() {
            // Deletion is skipped when the directory is already gone, so a second Dispose does
            // nothing. Path keeps its value afterwards.
            if (Directory.Exists(Path)) {
                Directory.Delete(Path, true);
            }
        }
    }
    #endregion

    #region Effect 
    #endregion

    #region Event 
    #endregion

    #region Parameter 
    #endregion

    #region Part
    #endregion

    #region Sequence 
    #endregion

    #region Singer 
    #endregion

    #region Style 
    #endregion

    #region UnitID 
    #endregion
}
