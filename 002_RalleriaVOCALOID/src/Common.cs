/*
 * Converts a 0–1 volume to decibels within -89.8 to 6.0 dB and back, and removes a directory tree
 * after clearing read-only flags. Both conversions are linear above -20 dB and curved below it.
 * Directory deletion swallows every exception, so callers get no sign of failure.
 */
using System;
using System.IO;

namespace Ralleria.VOCALOID
{
  /// <summary>
  /// 共用清單
  /// </summary>
  public static class Common
  {
    /// <summary>
    /// 音量的最小值<see langword="dB"/>
    /// </summary>
    public static double VolumeMinDB => -89.8;

    /// <summary>
    /// 音量的最大值<see langword="dB"/>
    /// </summary>
    public static double VolumeMaxDB => 6.0;

    /// <summary>
    /// 從音量計算分貝
    /// </summary>
    /// <param name="inputValue">音量(0 ~ 1)</param>
    /// <returns>分貝(<inheritdoc cref="VolumeMinDB"/> ~ <inheritdoc cref="VolumeMaxDB"/>)</returns>
    public static double CalcDB(double inputValue)
    {
      double result;
      // Volume 0 gives 6 dB and volume 1 gives -40 dB; for example, 0.5 gives -17 dB.
      double x = -inputValue * 46.0 + 6.0;
      if (x <= -40.0)
      {
        result = VolumeMinDB;
      }
      else if (x >= -20.0)
      {
        result = x;
      }
      else
      {
        // For x = -30: 10^-1.5 ≈ 0.0316, minus 0.01 is 0.0216, divided by 0.9 is 0.024, and
        // 20·log10 of that ≈ -32.4 dB.
        result = (20.0 * Math.Log10((Math.Pow(10.0, x / 20.0) - 0.01) / 0.9));
      }
      // Negative input pushes x above 6 (input -1 gives 52), which clamps to 6 dB.
      result = Math.Max(VolumeMinDB, Math.Min(VolumeMaxDB, result));
      return result;
    }

    /// <summary>
    /// 從分貝計算音量
    /// </summary>
    /// <param name="inputDB">分貝(<inheritdoc cref="VolumeMinDB"/> ~ <inheritdoc cref="VolumeMaxDB"/>)</param>
    /// <returns>音量(0 ~ 1)</returns>
    public static double CalcVolume(double inputDB)
    {
      double result;
      if (inputDB <= VolumeMinDB)
      {
        result = 0;
      }
      else if (inputDB >= -20.0)
      {
        // -20 dB gives 20/46 ≈ 0.435, and 6 dB gives exactly 1.
        result = (40.0 + inputDB) / 46.0;
      }
      else
      {
        result = (40.0 + 20.0 * Math.Log10(0.9 * Math.Pow(10.0, inputDB / 20.0) + 0.01)) / 46.0;
      }
      result = Math.Max(0, Math.Min(1, result));
      return result;
    }

    /// <summary>
    /// 刪除目錄
    /// </summary>
    /// <param name="dirPath">目錄路徑</param>
    public static void DeleteDirectory(string dirPath)
    {
      try
      {
        // An invalid path throws here and is silently ignored.
        DeleteDirectory(new DirectoryInfo(dirPath));
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// 刪除目錄
    /// </summary>
    /// <param name="directoryInfo">目錄</param>
    public static void DeleteDirectory(DirectoryInfo directoryInfo)
    {
      if (directoryInfo is null)
      {
        return;
      }
      try
      {
        foreach (var fileInfo in directoryInfo.GetFiles())
        {
          // Read-only files are cleared so the later recursive Delete can remove them.
          if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
          {
            fileInfo.Attributes = FileAttributes.Normal;
          }
        }
        foreach (var subDirectoryInfo in directoryInfo.GetDirectories())
        {
          // Each subdirectory is cleared and deleted first, before its parent is deleted.
          DeleteDirectory(subDirectoryInfo);
        }
        if ((directoryInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
          // Replacing the attributes with Directory drops the ReadOnly flag.
          directoryInfo.Attributes = FileAttributes.Directory;
        }
        directoryInfo.Delete(true);
      }
      catch (Exception)
      {
      }
    }
  }
}
