/*
 * Passes a file path from a second launch to the running instance. The client connects to a named
 * pipe, writes the path into a memory-mapped file of the same name as a 32-bit length followed by
 * the UTF-16 characters, then sends one byte. The server loop wakes on that byte, reads the
 * mapping back and hands the path to Startup. Startup brings the running window forward and, where
 * allowed, replaces the open document with the one at that path.
 */
using Ralleria.VOCALOID.VSM;

using System;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Windows;

namespace Ralleria.VOCALOID
{
  public static class NamedPipeController
  {
    /// <summary>
    /// True while the dispatcher thread is modal or a MessageBox is up; Startup then leaves the
    /// current document alone instead of replacing it under a dialog.
    /// </summary>
    private static bool HasModalWindow
    {
      get
      {
        if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
        {
          return true;
        }
        return MessageBox.IsShown;
      }
    }

    private static void Startup(string path)
    {
      HomeWindow? window = null;
      if (Application.Current.MainWindow?.IsVisible == true)
      {
        if (Application.Current.MainWindow is { WindowState: WindowState.Minimized })
        {
          Application.Current.MainWindow.WindowState = WindowState.Normal;
        }
        Application.Current.MainWindow?.Activate();
      }
      else
      {
        // With no visible main window, a splash window is only activated and the path is dropped,
        // while a home window is remembered for the handoff below.
        foreach (var each in Application.Current.Windows)
        {
          if (each is SplashWindow)
          {
            if (each is not Window splashWindow)
            {
              return;
            }
            splashWindow.Activate();
            return;
          }
          else if (each is HomeWindow)
          {
            window = each as HomeWindow;
            if (window == null)
              break;
            window.Activate();
            break;
          }
        }
      }
      string? path2 = 0 < path.Length ? path : null;
      if (string.IsNullOrEmpty(path2))
      {
        return;
      }
      // Re-sending the already open document only activates the window.
      if (path2 == App.Shared?.Document?.DocumentUri?.LocalPath)
      {
        return;
      }
      if (window != null)
      {
        // The path goes to the home window through DocumentPath and the window is closed, instead
        // of loading it here.
        window.DocumentPath = path2;
        window.Close();
        return;
      }
      if (HasModalWindow)
      {
        return;
      }
      if (((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel) is {
        Document: { } doc,
        VSMSequence: { } vsm,
      } model)
      {
        // No discards the changes, None or Cancel aborts, and Yes saves first and aborts if saving
        // fails.
        if (vsm.IsDirty)
        {
          var result = MessageBoxDeliverer.GeneralYesNoCancelQuestion(doc.SaveConfirmationMessage);
          switch (result)
          {
            case MessageBoxResult.No:
              break;
            case MessageBoxResult.None:
            case MessageBoxResult.Cancel:
              return;
            default:
              if (!model.Save())
              {
                return;
              }
              break;
          }
        }
        // The old model is closed before App.Shared.Document is replaced, and Refresh rebinds the
        // view model to the new document.
        model.Close();
        if (App.Shared is { } app)
        {
          app.Document = new Document();
          app.Document.Load(path2);
        }
        model.Refresh();
      }
    }

    public static async void RegisterPipeServer(string pipeName)
    {
      if (string.IsNullOrEmpty(pipeName))
      {
        return;
      }
      while (true)
      {
        // The single-instance server serves one client at a time; the stream is disposed at the
        // end of each pass, including after continue.
        using var serverStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        await serverStream.WaitForConnectionAsync().ConfigureAwait(true);
        var data = new byte[1];
        // The byte's value is ignored; its arrival only signals that the mapping has been written.
        await serverStream.ReadAsync(data).ConfigureAwait(true);
        try
        {
          using var memoryMappedFile = MemoryMappedFile.OpenExisting(pipeName);
          using var accessor = memoryMappedFile.CreateViewAccessor();
          var length = accessor.ReadInt32(0);
          // The length must fit after the 4-byte header in 2-byte chars: a 24-byte view allows at
          // most (24 - 4) / 2 = 10 characters.
          if (length < 0 || length > (accessor.Capacity - sizeof(Int32)) / sizeof(Char))
          {
            continue;
          }
          var buffer = new char[length];
          accessor.ReadArray(sizeof(Int32), buffer, 0, length);
          Startup(new string(buffer));
        }
        catch (FileNotFoundException) { }
      }
    }

    public static async void RegisterPipeClient(string pipeName, string path)
    {
      if (string.IsNullOrEmpty(pipeName) || string.IsNullOrEmpty(path))
      {
        return;
      }
      using var clientStream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
      await clientStream.ConnectAsync().ConfigureAwait(true);
      var buffer = path.ToCharArray();
      using MemoryMappedFile clientFile = MemoryMappedFile.CreateNew(pipeName, sizeof(Int32) + sizeof(Char) * buffer.Length);
      using var accessor = clientFile.CreateViewAccessor();
      accessor.Write(0, buffer.Length);
      accessor.WriteArray(sizeof(Int32), buffer, 0, buffer.Length);
      // This yields byte 0, which only signals the server.
      var collectFlag = Convert.ToByte("0", CultureInfo.InvariantCulture);
      byte[] data = { collectFlag };
      await clientStream.WriteAsync(data).ConfigureAwait(true);
      // The mapping is kept open until the server has read it and closed its end of the pipe
      // (the read then ends with no data); disposed at once, it could be gone before the server
      // opened it.
      await clientStream.ReadAsync(data).ConfigureAwait(true);
    }
  }
}
