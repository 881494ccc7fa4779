/*
 * Implements the COM-visible controller through which a native VST host drives the WPF editor: the
 * application lock, engine and window lifecycle, host notifications, and saving and restoring the
 * plugin state. The expected order is Initialize (stores the host context and takes the App lock),
 * then SetupProcessing (starts the audio engine), then the first nonzero SetActive (loads modules,
 * opens the document and shows the window); the private status field records how far this has got
 * and gates later calls. Project state travels as a .vpr file: ReadState writes the host's bytes
 * to a backup file and loads or stashes it, while WriteStatePrepare saves the document, moves it
 * to that backup file and reports its size, and WriteState then copies it into the host buffer.
 * Notifications that touch the document or views are queued to the WPF dispatcher, and engine
 * calls swallow DllNotFoundException so a missing native engine never reaches the host.
 */
using System;
namespace Ralleria.VOCALOID.VST
{
[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
[System.Runtime.InteropServices.Guid("8C63AA6F-CD14-4C55-B8AD-E5C9AA15E003")]
public class VSTPluginController : IVSTPluginController
{
    /// <summary>
    /// Shared by ReadState and WriteStatePrepare: every restored state and every accepted save
    /// passes through VSTBackup.vpr in this directory, and Terminate deletes the whole directory.
    /// </summary>
    private static readonly string VstBackupDirectoryPath = Ralleria.VOCALOID.PathResource.DirectoryPath.VSTBackup;
    private static readonly string VstBackupFilePath = System.IO.Path.Combine(VstBackupDirectoryPath, "VSTBackup.vpr");
    private static readonly string VstWriteDirectoryPath = Ralleria.VOCALOID.PathResource.DirectoryPath.VSTWrite;
    /// <summary>
    /// Base name handed to Document.Save; the saved file's full path is read back from DocumentUri,
    /// not built here.
    /// </summary>
    private static readonly string VstWriteFileName = "VST";

    /// <summary>
    /// SetupProcessing moves NoInstance to EngineInitialized or InitializeFailed, SetActive moves
    /// EngineInitialized to Initialized or InitializeFailed, and ShowMainWindow moves Initialized
    /// to Active; nothing here moves it back.
    /// </summary>
    private enum Status : short
    {
        NoInstance = 0,
        EngineInitialized, //VocVstiSetupProcessingが呼ばれた場合
        Initialized, // VocVstiSetActiveに1が入って正常にシーケンスがロードされた場合
        InitializeFailed, // VocVstiSetActiveの1の時
        Active,
    }

    /// <summary>
    /// Codes returned to the host as int by SetupProcessing and SetActive; Success is 0 and the
    /// failures are negative.
    /// </summary>
    private enum ActiveError
    {
        Success = 0,
        Other = -10001,
        NotOwnsLock = -10003,
        InitEngineError = -10004,
    }

    private readonly VSTHost vstHost;

    private SplashWindow splashWindow;

    /// <summary>
    /// Host callback context, null until Initialize; the Request and SetDirty forwarders do nothing
    /// while it is null.
    /// </summary>
    private VocVstiContext? context;
    /// <summary>
    /// Set once a backup file has been written; WriteStatePrepare falls back to that file only when
    /// this is true.
    /// </summary>
    private bool hasValidVSTBackup = false;

    /// <summary>
    /// Path ReadState stores when no window or document can take the state yet; SetActive uses it
    /// once and clears it, and WriteStatePrepare uses it when no document can be saved.
    /// </summary>
    private string documentPath = string.Empty;

    private Status status = Status.NoInstance;

    public string VSTHostName { get; private set; } = string.Empty;


    private bool isFirstActive = true;//VocVstiSetActiveが最初に実行されたかの判定。ガイドへの対応（試用版アクティベーションキーを使ったあと他のネイティブアクティベーションキーに差し替え）

    /// <summary>
    /// Chosen by WriteStatePrepare and read by the following WriteState, so the two calls must come
    /// in that order.
    /// </summary>
    private string writeFilePath = string.Empty;

    public VSTPluginController()
    {
        vstHost = new VSTHost();
    }

    /// <summary>
    /// Returns 0 on success, -2 when creating the App throws, -3 when it yields null and -1 when
    /// the lock cannot be taken; the context is stored first in every case.
    /// </summary>
    public int Initialize(VocVstiContext context)
    {
        SetupContext(context);

        App application;

        try
        {
            application = App.CreateAndLoadResource(this);
        }
        catch (Exception)
        {
            return -2;
        }


        if (application is null)
        {
            return -3;
        }

        if (application.TryLock() is false)
        {
            return -1;
        }

        return 0;
    }

    private void SetupContext(VocVstiContext context)
    {
        this.context = new VocVstiContext?(context);
    }

    /// <summary>
    /// Does its work only when this App holds the lock, so a failed Initialize leaves files and
    /// engine untouched; the backup directory is removed first, then the engine is shut down, and
    /// the lock is released last.
    /// </summary>
    public void Terminate()
    {
        App? app = System.Windows.Application.Current as App;

        if (app != null && app.IsLocked)
        {
            // remove temp dirctory in terminate
            try
            {
                var temporaryDirectoryPath = VstBackupDirectoryPath;
                if (System.IO.Directory.Exists(temporaryDirectoryPath))
                {
                    System.IO.Directory.Delete(temporaryDirectoryPath, true);
                }
            }
            catch (Exception)
            {
                // At Terminate, Even if file delete failed, Do not send the error to the host.
            }

            app.TerminateVST();
            app.Unlock();
        }
    }

    public void DestroyMainWindow()
    {
        // Outside Active no window has been shown by ShowMainWindow, so nothing is closed; status
        // stays Active after the close.
        if (status == Status.Active)
        {
            System.Windows.Application? app = System.Windows.Application.Current;
            if (app != null)
            {
                MainWindow? window = app.MainWindow as MainWindow;
                if (window != null)
                {
                    window.GenuinClose();
                    app.MainWindow = null;
                }
            }
        }
    }

    public void ShowMainWindow()
    {
        App? app = System.Windows.Application.Current as App;
        if (app is null)
        {
            return;
        }

        // The first call after a successful SetActive shows the window and promotes the status to
        // Active; later calls only unhide, restore and raise the existing window.
        switch (status)
        {
            case Status.Initialized:
                app.MainWindow?.Show();
                status = Status.Active;
                break;
            case Status.Active:
                MainWindow? window = app.MainWindow as MainWindow;
                if (window is not null)
                {
                    if (window.IsVisible is false)
                    {
                        window.Show();
                    }
                    if (window.WindowState == System.Windows.WindowState.Minimized)
                    {
                        window.WindowState = System.Windows.WindowState.Normal;
                    }
                    WindowHelper.SendWpfWindowTop(window);
                }
                break;
            case Status.NoInstance:
            case Status.EngineInitialized:
            case Status.InitializeFailed:
            default:
                break;
        }
    }

    public void NotifyProcessActive(short enabled)
    {
        if (enabled != 0)
        {
            // VST3 Rendering sample process must have sample guide stop.
            AudioPlayer.StopGuideSoundAll();
        }
    }

    /// <summary>
    /// Forwarded to the engine on the caller's thread; if the native engine library cannot be
    /// loaded the change is dropped without error.
    /// </summary>
    public void NotifySampleRateDidChange(int sampleRate)
    {
        try
        {
            Ralleria.VOCALOID.VAE.VEAudioEngine.SetSampleRateFromHost(sampleRate);
        }
        catch (DllNotFoundException)
        {
        }
    }

    public void NotifyCurrentPositionDidChange(int posPPQ15360Tick, uint tempo, uint playMode)
    {
        try
        {
            // The raw playMode from the host is cast directly to VEPlayMode.
            Ralleria.VOCALOID.VAE.VEAudioEngine.SetCurrentPositionFromHost(posPPQ15360Tick, tempo, (Ralleria.VOCALOID.VAE.VEPlayMode)playMode);
        }
        catch (DllNotFoundException)
        {
        }
    }

    public void NotifyPlaybackDidChange(short playbackStatus)
    {
        AudioPlayer? player = App.AudioPlayer;
        if (player is null)
        {
            return;
        }

        // With the VSTWithReWire connection the notification is ignored for both the engine and
        // the player flag.
        if (player.ConnectMode == Ralleria.VOCALOID.VAE.VEConnectMode.VSTWithReWire)
        {
            return;
        }

        try
        {
            Ralleria.VOCALOID.VAE.VEAudioEngine.SetPlaybackFromHost(playbackStatus);
        }
        catch (DllNotFoundException)
        {
        }

        // The engine is updated synchronously, while IsPlaying is set later on the UI thread; the
        // player is fetched again inside the callback because App.AudioPlayer is read anew at that
        // time.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
        {
            var player = App.AudioPlayer;
            if (player != null)
            {
                player.IsPlaying = playbackStatus != 0;
                if (playbackStatus != 0)
                {
                    player.SetPlayStartedPositionARA();
                }
            }
        });
    }

    public void NotifyLoopDidChange(short enabled, int startPPQ15360Tick, int endPPQ15360Tick)
    {
        AudioPlayer? player = App.AudioPlayer;
        if (player is null)
        {
            return;
        }

        // Loop changes are likewise ignored with the VSTWithReWire connection; otherwise any
        // nonzero enabled turns the loop on over the given range.
        if (player.ConnectMode == Ralleria.VOCALOID.VAE.VEConnectMode.VSTWithReWire)
        {
            // refresh as much info as possible. leave data as VST.
            return;
        }

        try
        {
            Ralleria.VOCALOID.VAE.VEPPQTickRange playRange = new Ralleria.VOCALOID.VAE.VEPPQTickRange(startPPQ15360Tick, endPPQ15360Tick);
            Ralleria.VOCALOID.VAE.VEAudioEngine.SetLoopFromHost(enabled != 0, playRange);
        }
        catch (DllNotFoundException)
        {
        }
    }

    public void NotifyTempoEventsDidChange()
    {
        // tempo events must be readed at main thread
        System.Windows.Application.Current?.Dispatcher?.BeginInvoke(() =>
        {
            // context is read only when the queued callback runs, so a notification before
            // Initialize does nothing.
            if (context.HasValue is false)
            {
                return;
            }

            VocVstiContext vstiContext = context.Value;
            // A zero handle means nothing can be read; any other handle is closed in the finally
            // block below.
            IntPtr reader = vstiContext.CreateTempoReader();
            if (reader == IntPtr.Zero)
            {
                return;
            }

            var list = new System.Collections.Generic.List<VocVstiStandardTempoEvent>();

            IntPtr readData = IntPtr.Zero;
            try
            {
                // Reads in chunks of up to 4096 events; a read that fills the buffer exactly may
                // have more behind it, so the loop repeats, and a shorter read ends it. For
                // example, with a 16-byte struct the buffer is 65536 bytes: a read of 65536 bytes
                // adds 4096 events and loops again, a read of 320 bytes adds 20 and stops.
                int maxEvents = 4096;
                int structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(VocVstiStandardTempoEvent));
                readData = System.Runtime.InteropServices.Marshal.AllocHGlobal(maxEvents * structSize);

                uint readSize;
                do
                {
                    readSize = vstiContext.ReadTempo(reader, readData, (uint)(maxEvents * structSize));
                    if (readSize > 0)
                    {
                        // Integer division drops any trailing bytes that do not form a whole
                        // struct.
                        long numEvents = readSize / structSize;
                        IntPtr current = readData;
                        for (uint i = 0; i < numEvents; i++)
                        {
                            object? tempoObj = System.Runtime.InteropServices.Marshal.PtrToStructure(current, typeof(VocVstiStandardTempoEvent));
                            if (tempoObj is VocVstiStandardTempoEvent)
                            {
                                VocVstiStandardTempoEvent item = (VocVstiStandardTempoEvent)tempoObj;
                                list.Add(item);
                            }
                            current += structSize;
                        }
                    }
                }
                while (readSize >= maxEvents * structSize);
            }
            catch (OutOfMemoryException)
            {
            }
            catch (System.ArgumentException)
            {
            }
            finally
            {
                if (readData != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(readData);
                }
                vstiContext.CloseTempoReader(reader);
            }

            // Reached even after an allocation or marshalling failure, passing on whatever events
            // were collected, possibly none.
            App.AudioPlayer?.NotifyTempoEventsDidChange(list);
        });
    }

    public void NotifyARAConnectionDidChange(short isConnected)
    {
        System.Windows.Application.Current?.Dispatcher?.BeginInvoke(() =>
        {
            // Queued to the UI thread like the other player updates; any nonzero value counts as
            // connected.
            App.AudioPlayer?.NotifyARAConnectionDidChange(isConnected != 0);
        });
    }

    public void NotifyOfflineDidChange(short offline)
    {
        // VEAudioPlayer.VSTMixdownEnabled change may cause update of VEDocument and that may cause update of views,
        // so it must be done on main thread. Otherwise it may cause a sharing violation exception.
        System.Windows.Application.Current?.Dispatcher?.BeginInvoke(() =>
        {
            App.AudioPlayer?.SetVSTMixdownEnabled(offline != 0);
        });
    }

    /// <summary>
    /// Returns 0 only when the structure is read from data and the engine accepts it; a missing
    /// player, a nonzero engine result or any exception gives -1.
    /// </summary>
    public short RenderWaveDataParams(IntPtr data, int dataSize)
    {
        if (App.AudioPlayer is null)
        {
            return -1;
        }

        try
        {
            var waveData = System.Runtime.InteropServices.Marshal.PtrToStructure(data, typeof(Ralleria.VOCALOID.VAE.VocRWWaveDataParams));
            if (waveData is Ralleria.VOCALOID.VAE.VocRWWaveDataParams)
            {
                Ralleria.VOCALOID.VAE.VocRWWaveDataParams renderParam = (Ralleria.VOCALOID.VAE.VocRWWaveDataParams)waveData;
                if (Ralleria.VOCALOID.VAE.VEAudioEngine.RenderWaveDataParams(ref renderParam) != 0)
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }
        catch (DllNotFoundException)
        {
            return -1;
        }
        catch (Exception)
        {
            return -1;
        }

        return 0;
    }

    public void NotifyEventInfo(VocVstiEventInfo info)
    {
        // Called synchronously on the host's thread, unlike the dispatcher-based notifications.
        if (App.AudioPlayer != null && App.AudioPlayer.ReceiveEventInfo != null)
        {
            App.AudioPlayer.ReceiveEventInfo(info);
        }
    }

    public void NotifyHostInfo(VocVstiHostInfo info)
    {
        // A zero or negative size leaves the previous VSTHostName in place.
        if (info.HostnameBufferSize <= 0)
        {
            return;
        }

        try
        {
            byte[] buffer = new byte[info.HostnameBufferSize];

            System.Runtime.InteropServices.Marshal.Copy(info.HostnameBuffer, buffer, 0, (int)info.HostnameBufferSize);

            // NULL is one byte.
            // In the worst case, the last byte is seen as NULL. ok bad case.
            int nullIndex = 0;
            // Example: the bytes of "Host" followed by 0 give nullIndex 4 and the name "Host"; if
            // the first byte is 0, or no 0 byte appears at all, nullIndex stays 0 and the name
            // becomes empty.
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == 0)
                {
                    nullIndex = i;
                    break;
                }
            }

            if (nullIndex > 0)
            {
                VSTHostName = System.Text.Encoding.UTF8.GetString(buffer, 0, nullIndex);
            }
            else
            {
                VSTHostName = string.Empty;
            }
        }
        catch (Exception)
        {
            // Error must not effect VST.
            // nothing to do.
        }
    }

    /// <summary>
    /// Writes the host's state bytes to the backup .vpr, replacing any earlier one, then restores
    /// from that file. Returns -1 for an empty request or a failed write, and 0 once the state has
    /// been loaded or stored in documentPath for SetActive.
    /// </summary>
    public int ReadState(IntPtr buffer, int numBytes)
    {
        if (numBytes <= 0)
        {
            return -1;
        }

        // Cleared first so a path left by an earlier call is not picked up if this one fails.
        documentPath = string.Empty;

        //以前の復元用一時保存VPRを消しておく(正しく復元できない場合が多かったため)
        var tempPath = VstBackupFilePath;

        try
        {
            var data = new byte[numBytes];
            System.Runtime.InteropServices.Marshal.Copy(buffer, data, 0, numBytes);

            System.IO.Directory.CreateDirectory(VstBackupDirectoryPath);

            using var fram = new System.IO.FileStream(tempPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            fram.Write(data, 0, data.Length);
        }
        catch (Exception)
        {
            // The host sends blank data at startup.
            return -1;
        }

        // Set as soon as the file exists, before any load is tried, so WriteStatePrepare can fall
        // back to it even if loading below fails.
        hasValidVSTBackup = true;

        int returnee = -1;

        try
        {
            var app = System.Windows.Application.Current;
            var window = app?.MainWindow;
            if (window?.DataContext is MainViewModel viewModel)
            {
                // After the UI has rendered, the open project is closed and replaced by a fresh
                // Document loaded from the file and the view model is refreshed; before that, the
                // existing Document loads the file instead.
                if (App.ContentRenderDone)
                {
                    viewModel.ClearTemporarySettings();
                    viewModel.Close();
                    var lApp = App.Shared;
                    if (lApp is not null)
                    {
                        lApp.Document = new Document();
                        lApp.Document.Load(tempPath);
                        viewModel.Refresh();
                    }
                    else
                    {
                        documentPath = tempPath;
                    }
                }
                else
                {
                    if (App.Shared is App appInstance && appInstance.Document is Document document)
                    {
                        document.Load(tempPath);

                        document.AssignPath(tempPath);
                    }
                    else
                    {
                        documentPath = tempPath;
                    }
                }
            }
            else
            {
                // Without a main window whose DataContext is a MainViewModel the state is only
                // remembered, and SetActive opens it when it builds the window.
                documentPath = tempPath;
            }
            // Reached only if no step above threw; an exception leaves the result at -1.
            returnee = 0;
        }
        catch (Exception)
        {
            // nothing to do.
            // maybe system application startup. not yet create mainwindow.
            // vdn20410 procRWState called many times it cause null pointering exception.
        }

        return returnee;
    }

    /// <summary>
    /// First half of the two-step save: chooses the file to send, moves it to the backup path and
    /// reports its size in bufSize, after which WriteState copies it into the host buffer. Returns
    /// 0 when a file smaller than maxBufSize was found, otherwise -1.
    /// </summary>
    public int WriteStatePrepare(long maxBufSize, ref long bufSize)
    {
        writeFilePath = string.Empty;
        int resultFlag = -1;
        bool hasValidVSTFile = false;

        try
        {
            var document = App.Shared?.Document;
            // A savable document is written to the VSTWrite directory under the fixed name; if
            // that save fails, an error is shown, the host is marked dirty and -1 is returned.
            if (document is not null && document.CanSave)
            {
                //VSTで編集したプロジェクトの保存はbackupフォルダに直接保存。AppDataにspraded1.vprが作られる現象対応
                string TempWriteDirectory = VstWriteDirectoryPath;
                System.IO.Directory.CreateDirectory(TempWriteDirectory);

                // VST では SaveAs の代わりに白紙保存しようとする。そのとき意味のあるパスが渡されないため、VST を使用していると思われる場合は代わりに固定値のファイルに保存する
                if (!document.Save(TempWriteDirectory, VstWriteFileName))
                {
                    System.Windows.Application.Current?.Dispatcher?.BeginInvoke(() =>
                    {
                        MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Save_Sequence_Error);
                        this.SetDirty();
                    });
                    return -1;
                }

                writeFilePath = document.DocumentUri?.LocalPath ?? string.Empty;
            }
            else if (!string.IsNullOrEmpty(documentPath))
            {
                //VSTでWP起動→デフォルト音源選択→ステート無しなのにずっとstateが取られ続ける挙動(要調整)
                //ステートファイルとして有効なパスを渡す必要性があるため、tempファイルを作っておく
                writeFilePath = documentPath;
            }
            else
            {
                return -1;
            }


            // Any exception from here on, from the Uri or the file operations, is swallowed and
            // leaves resultFlag at -1.
            if (System.Uri.IsWellFormedUriString(new Uri(writeFilePath).AbsoluteUri, UriKind.Absolute))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(writeFilePath);

                // The check is strict: with maxBufSize 1000 a 999-byte file is accepted and a
                // 1000-byte file is not. An accepted file is moved into the backup path unless it
                // already is that path, so after this branch the backup holds the file being sent.
                if (fileInfo.Length < maxBufSize)
                {
                    //vdn-20890 ステートをファイルオープン内容にする
                    if (writeFilePath != VstBackupFilePath)
                    {
                        System.IO.Directory.CreateDirectory(VstBackupDirectoryPath);
                        System.IO.File.Copy(writeFilePath, VstBackupFilePath, true);
                        System.IO.File.Delete(writeFilePath);
                        hasValidVSTBackup = true;
                    }
                    bufSize = (int)fileInfo.Length;
                    writeFilePath = VstBackupFilePath;
                    resultFlag = 0;
                    hasValidVSTFile = true;
                }
                else
                {
                    // When the current state is too large, the earlier backup is offered instead
                    // if it fits; resultFlag becomes 0 but hasValidVSTFile stays false.
                    if (hasValidVSTBackup)
                    {
                        System.IO.FileInfo tempFileInfo = new System.IO.FileInfo(VstBackupFilePath);

                        if (tempFileInfo.Length < maxBufSize)
                        {
                            bufSize = (int)tempFileInfo.Length;
                            writeFilePath = VstBackupFilePath;
                            resultFlag = 0;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        // The too-large message is queued whenever the current file was not used, including when
        // the backup fallback succeeded or an exception occurred; the early -1 returns above skip
        // it.
        if (!hasValidVSTFile)
        {
            System.Windows.Application.Current?.Dispatcher?.BeginInvoke(() =>
            {
                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Save_TooLargeSequence_Error);
                this.SetDirty();
            });
        }
        return resultFlag;
    }


    /// <summary>
    /// Copies the file chosen by WriteStatePrepare into the host buffer; here the limit is
    /// inclusive, so a file of exactly bufSize bytes is copied. Returns -1 if the file is larger,
    /// missing or unreadable, leaving numBytes unchanged.
    /// </summary>
    public int WriteState(IntPtr buffer, int bufSize, ref int numBytes)
    {
        int resultFlag = -1;

        try
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(writeFilePath);
            int size = (int)fileInfo.Length;
            if (size <= bufSize)
            {
                System.IO.FileStream fs = new System.IO.FileStream(writeFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                byte[] bytes = new byte[size];

                fs.Read(bytes, 0, size);
                fs.Close();

                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer, size);

                numBytes = size;

                resultFlag = 0;
            }
        }
        catch (Exception)
        {
        }

        return resultFlag;
    }

    /// <summary>
    /// Requires that this App holds the lock taken in Initialize. Once status has left NoInstance
    /// it returns 0 without touching the engine, even if an earlier attempt failed.
    /// </summary>
    public int SetupProcessing()
    {
        App? app = System.Windows.Application.Current as App;

        if (app is null || app.IsLocked is false)
        {
            return (int)ActiveError.NotOwnsLock;
        }

        if (status != Status.NoInstance)
        {
            return 0; // success
        }

        // Connection mode is ARA when the user setting enables it, otherwise VSTRequest if the
        // host supports ReWire, otherwise plain VST; any nonzero result from InitEngine counts as
        // failure.
        if (App.InitEngine(new Func<Ralleria.VOCALOID.VAE.VEConnectMode>(() =>
            {
                if (UserSettings.Instance.ARAClientEnabled)
                {
                    return Ralleria.VOCALOID.VAE.VEConnectMode.VSTWithARA;
                }
                return vstHost.CanSupportVSTWithReWire() ? Ralleria.VOCALOID.VAE.VEConnectMode.VSTRequest : Ralleria.VOCALOID.VAE.VEConnectMode.VST;
            }).Invoke(), null) != 0)
        {
            status = Status.InitializeFailed;
            // With isFirstActive cleared, a later SetActive returns Success at its first check
            // without creating the window.
            isFirstActive = false;

            return (int)ActiveError.InitEngineError;
        }

        status = Status.EngineInitialized;
        return 0; // success
    }

    /// <summary>
    /// Reports the ARA setting to the host as 1 or 0.
    /// </summary>
    public int IsARAClientEnabled()
    {
        if (UserSettings.Instance.ARAClientEnabled)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Only the first nonzero call does any work; a zero state and every later call return 0.
    /// </summary>
    public int SetActive(short state)
    {
        // VST3 DAW can't execute setActive(False)
        if (state == 0)
        {
            return 0;
        }

        if (isFirstActive is false)
        {
            return (int)ActiveError.Success;
        }

        // Cleared before the lock and status checks, so a first call that fails there is not
        // retried.
        isFirstActive = false;

        App? app = System.Windows.Application.Current as App;

        if (app is null || app.IsLocked is false)
        {
            return (int)ActiveError.NotOwnsLock;
        }

        if (status != Status.EngineInitialized)
        {
            return (int)ActiveError.InitEngineError;
        }

        // An existing main window is reused; the splash window stays up only while
        // InitializeModule runs and is released afterwards.
        app.MainWindow = app.MainWindow ?? new MainWindow();

        if(splashWindow is null)
        {
            splashWindow = new SplashWindow();
        }

        splashWindow.Show();
        var result = App.InitializeModule(splashWindow);
        splashWindow.Close();
        splashWindow = null;

        if (result is App.ModuleResult.Success)
        {
            status = Status.Initialized;
        }
        else
        {
            status = Status.InitializeFailed;
        }

        if (result is App.ModuleResult.Success)
        {
            // A path stored by ReadState is used once and cleared, so the new Document opens the
            // host's saved state; otherwise it gets an empty path.
            var path = string.Empty;
            if (!string.IsNullOrEmpty(documentPath))
            {
                // Do Not Reset writeFilePath at WriteVocState.ReadComplete. It period is end when open gui dialog
                // Assign at VstIfImpl.cpp::procSetActive

                // DO NOT USE Document.Path. to open a window, I need imitate READ document state.
                path = documentPath;
                documentPath = string.Empty;
            }

            app.Document = new Document();
            app.Document.AssignPath(path);

            // ShowMainWindow sees Initialized here and moves the status to Active.
            ShowMainWindow();
            App.StartServices(app.MainWindow);
        }

        // The ModuleResult value is returned to the host as an int.
        return (int)result;
    }


    public void NotifyParent(IntPtr ptr)
    {
        vstHost.NotifyParent(ptr);
    }

    public void SendKeyDownToHost()
    {
        vstHost.SendKeyDownToHost();
    }

    /// <summary>
    /// These forwarders reach the host only after Initialize has stored the context; before that
    /// each one does nothing.
    /// </summary>
    public void RequestSampleRate()
    {
        context?.RequestSampleRate();
    }

    public void RequestCurrentPosition()
    {
        context?.RequestCurrentPosition();
    }

    public void SetDirty()
    {
        context?.SetDirty();
    }

    public void SetGuideSoundSamplePosition(long samplePosition)
    {
        context?.SetGuideSoundSamplePosition(samplePosition);
    }

    public void RequestStartPlayback()
    {
        context?.RequestStartPlayback();
    }

    public void RequestStopPlayback()
    {
        context?.RequestStopPlayback();
    }

    public void RequestSetPlaybackPosition(double timePosition)
    {
        context?.RequestSetPlaybackPosition(timePosition);
    }

    public void RequestEnableLoop(bool enable)
    {
        context?.RequestEnableLoop(enable);
    }

    public void RequestSetLoopRange(double beginTimePosition, double endTimePosition)
    {
        context?.RequestSetLoopRange(beginTimePosition, endTimePosition);
    }

    public void RequestTimelineEvents()
    {
        context?.RequestTimelineEvents();
    }
}
}
