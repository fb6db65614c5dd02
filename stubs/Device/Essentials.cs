// The phone stand-in (stands in for the Android phone): the Essentials services the phone provides.
using System.Collections.Concurrent;
using System.Reflection;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Media;
using Controls.UserDialogs.Maui;

namespace Device;

static class Essentials
{
    internal static readonly Net Network = new();
    internal static readonly Info AppAndDevice = new();

    public static void Install(Phone phone, UiThread ui)
    {
        // The app keeps its files in MyDocuments, on the phone its own storage: here the home folder
        // (.NET on Linux takes it from XDG_DOCUMENTS_DIR, else ~/Documents only if that exists).
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR")))
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        Set(typeof(DeviceInfo), "SetCurrent", AppAndDevice);
        Set(typeof(AppInfo), "SetCurrent", AppAndDevice);
        Set(typeof(DeviceDisplay), "SetCurrent", new Display());
        Set(typeof(Connectivity), "SetCurrent", Network);
        Set(typeof(Preferences), "SetDefault", new Prefs());
        var opener = new Opener(phone);
        foreach (var t in new[] { typeof(Launcher), typeof(Browser), typeof(Share), typeof(PhoneDialer), typeof(MediaPicker) })
            Set(t, "SetDefault", opener);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { (Func<bool>)(() => ui.IsUiThread), (Action<Action>)(a => ui.Post(_ => a(), null)) });
        DispatcherProvider.SetCurrent(ui);
        DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, FontSizes>();
        Patches.Apply();
    }

    static void Set(Type t, string name, object impl)
    {
        var m = t.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
            .First(m => m.Name == name && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(impl));
        m.Invoke(null, new[] { impl });
    }

    /// <summary>An Android phone (14 unless a command says otherwise), and the app on it.</summary>
    internal sealed class Info : IDeviceInfo, IAppInfo
    {
        public AppTheme Theme = AppTheme.Light;
        public string Model => "Android phone";
        public string Manufacturer => "Generic";
        public string Name => "Phone";
        public string VersionString { get; set; } = "14";
        public Version Version => Version.Parse(VersionString.Contains('.') ? VersionString : VersionString + ".0");
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;
        public string PackageName => "com.example.catalogos";
        string IAppInfo.Name => "Catálogos";
        string IAppInfo.VersionString => "1.0";
        Version IAppInfo.Version => new(1, 0);
        public string BuildString => "1";
        /// <summary>
        /// Does nothing here. On a phone, AppInfo.ShowSettingsUI opens the app's settings screen.
        /// </summary>
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => Theme;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>Android's named font sizes (FontSize="Subtitle" and the like).</summary>
    sealed class FontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            NamedSize.Caption => 12, _ => 14,
        };
    }

    sealed class Display : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    internal sealed class Net : IConnectivity
    {
        public bool Online = true;
        public NetworkAccess NetworkAccess => Online ? NetworkAccess.Internet : NetworkAccess.None;
        public IEnumerable<ConnectionProfile> ConnectionProfiles => Online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        public void Switch(bool online)
        {
            Online = online;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }
    }

    /// <summary>Preferences kept in memory while the phone runs.</summary>
    sealed class Prefs : IPreferences
    {
        readonly ConcurrentDictionary<string, object> values = new();
        static string K(string key, string shared) => (shared ?? "") + "\n" + key;
        public bool ContainsKey(string key, string sharedName = null) => values.ContainsKey(K(key, sharedName));
        public void Remove(string key, string sharedName = null) => values.TryRemove(K(key, sharedName), out _);
        public void Clear(string sharedName = null)
        {
            foreach (var k in values.Keys.Where(k => k.StartsWith((sharedName ?? "") + "\n"))) values.TryRemove(k, out _);
        }
        public void Set<T>(string key, T value, string sharedName = null)
        {
            if (value == null) Remove(key, sharedName); else values[K(key, sharedName)] = value;
        }
        public T Get<T>(string key, T defaultValue, string sharedName = null) =>
            values.TryGetValue(K(key, sharedName), out var v) && v is T t ? t : defaultValue;
    }

    /// <summary>What the phone opens for the app: links, shares, the dialler and the photo gallery.</summary>
    sealed class Opener : ILauncher, IBrowser, IShare, IPhoneDialer, IMediaPicker
    {
        readonly Phone phone;
        public Opener(Phone phone) => this.phone = phone;
        Task<bool> Show(string what) { phone.Note("open: " + what); return Task.FromResult(true); }
        /// <summary>
        /// Always true here. On Android, MAUI's Launcher answers false when no app can handle the
        /// URI.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => Show(uri.OriginalString);
        public Task<bool> OpenAsync(OpenFileRequest request) => Show(request.File?.FullPath);
        public Task<bool> TryOpenAsync(Uri uri) => Show(uri.OriginalString);
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Show(uri.OriginalString);
        public Task RequestAsync(ShareTextRequest r)
        {
            phone.Note("share: " + string.Join(" ", new[] { r.Title, r.Subject, r.Text, r.Uri }.Where(s => !string.IsNullOrEmpty(s))));
            return Task.CompletedTask;
        }
        public Task RequestAsync(ShareFileRequest r) { phone.Note("share: " + r.Title + " " + r.File?.FullPath); return Task.CompletedTask; }
        public Task RequestAsync(ShareMultipleFilesRequest r)
        {
            phone.Note("share: " + r.Title + " " + string.Join(" ", r.Files.Select(f => f.FullPath)));
            return Task.CompletedTask;
        }
        public bool IsSupported => true;
        public void Open(string number) => phone.Note("dial: " + number);
        public bool IsCaptureSupported => true;
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Photo("gallery"));
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Photo("camera"));
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult> { Photo("gallery") });
        /// <summary>
        /// Always null here, which looks like a cancelled pick. A phone would let the user choose a
        /// video.
        /// </summary>
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);

        /// <summary>A small photo from the phone's gallery folder (a 1x1 PNG made when first asked for).</summary>
        FileResult Photo(string from)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures");
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "photo.png");
            if (!File.Exists(file))
                File.WriteAllBytes(file, Convert.FromBase64String(
                    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
            phone.Note($"photo: {from} {file}");
            return new FileResult(file);
        }
    }
}

/// <summary>What the phone's platform does that MAUI on plain net10.0 leaves out: permissions are
/// granted, page alerts and action sheets come to the phone, scrolling finishes at once.</summary>
static class Patches
{
    public static void Apply()
    {
        var h = new Harmony("phone.stand-in");
        var bp = typeof(Permissions.BasePlatformPermission);
        Prefix(h, bp.GetMethod("CheckStatusAsync"), nameof(Granted));
        Prefix(h, bp.GetMethod("RequestAsync"), nameof(Granted));
        Prefix(h, bp.GetMethod("ShouldShowRationale"), nameof(False));
        Prefix(h, bp.GetMethod("EnsureDeclared"), nameof(Skip));
        foreach (var m in typeof(Page).GetMethods().Where(m => m.Name is "DisplayAlertAsync" or "DisplayActionSheetAsync"
                     && m.GetParameters().Any(p => p.ParameterType == typeof(FlowDirection))))
            Prefix(h, m, m.Name == "DisplayActionSheetAsync" ? nameof(Sheet) : m.ReturnType == typeof(Task) ? nameof(Alert) : nameof(Confirm));
        // The app's dialogs (Controls.UserDialogs.Maui stand-in) stay on screen until answered.
        h.Patch(typeof(UserDialogs).GetMethod("AlertAsync"), postfix: new HarmonyMethod(typeof(Patches).GetMethod(nameof(AlertShown), BindingFlags.NonPublic | BindingFlags.Static)));
        h.Patch(typeof(UserDialogs).GetMethod("ConfirmAsync"), postfix: new HarmonyMethod(typeof(Patches).GetMethod(nameof(ConfirmShown), BindingFlags.NonPublic | BindingFlags.Static)));
        foreach (var m in typeof(ScrollView).GetMethods().Where(m => m.Name == "ScrollToAsync"))
            Prefix(h, m, nameof(Scrolled));
    }

    static void Prefix(Harmony h, MethodInfo target, string patch) =>
        h.Patch(target, prefix: new HarmonyMethod(typeof(Patches).GetMethod(patch, BindingFlags.NonPublic | BindingFlags.Static)));

    /// <summary>
    /// Every permission reads as granted here, whereas on Android the user can deny it.
    /// </summary>
    static bool Granted(ref Task<PermissionStatus> __result) { __result = Task.FromResult(PermissionStatus.Granted); return false; }
    static bool False(ref bool __result) { __result = false; return false; }
    static bool Skip() => false;
    static bool Scrolled(ref Task __result) { __result = Task.CompletedTask; return false; }

    // AlertAsync(message, title, okText, token); ConfirmAsync(config, token). UserDialogs.Answer answers the oldest.
    static void AlertShown(object[] __args, Task __result) =>
        Phone.Current.Open(new Phone.Dialog($"alert: {__args[1]}: {__args[0]}", new[] { (string)__args[2] ?? "Ok" }, _ => UserDialogs.Answer(true)), __result);
    static void ConfirmShown(object[] __args, Task<bool> __result)
    {
        var c = (ConfirmConfig)__args[0];
        Phone.Current.Open(new Phone.Dialog($"confirm: {c.Title}: {c.Message}", new[] { c.OkText, c.CancelText }, b => UserDialogs.Answer(b == c.OkText)), __result);
    }

    // DisplayAlertAsync(title, message, cancel, flow) / (title, message, accept, cancel, flow);
    // DisplayActionSheetAsync(title, cancel, destruction, flow, buttons).
    static bool Alert(object[] __args, ref Task __result)
    {
        __result = Phone.Current.Ask("alert", (string)__args[0], (string)__args[1], null, (string)__args[2]);
        return false;
    }
    static bool Confirm(object[] __args, ref Task<bool> __result)
    {
        var t = Phone.Current.Ask("alert", (string)__args[0], (string)__args[1], null, (string)__args[3], (string)__args[2]);
        __result = t.ContinueWith(a => a.Result == (string)__args[2], TaskScheduler.Default);
        return false;
    }
    static bool Sheet(object[] __args, ref Task<string> __result)
    {
        __result = Phone.Current.Ask("action sheet", (string)__args[0], null, (string)__args[2], (string)__args[1], (string[])__args[4]);
        return false;
    }
}
