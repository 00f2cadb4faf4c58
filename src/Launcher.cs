/*
 * Builds and runs the launcher's main window from an embedded XAML resource. The constructor loads
 * settings and the catalog, connects the named controls to handlers and, when interactive, starts
 * the music, status and catalog timers. Long actions go through Run, which sets the busy flag,
 * disables conflicting buttons and creates the CancellationTokenSource that Check, the mod
 * download and UpdateLauncher read. The catalog, the selected server and the last mod results are
 * shared state: Check refreshes the catalog and then refills last, and Connect and DownloadMods
 * act on last. Worker-thread progress reaches the window through Status, which marshals to the
 * dispatcher.
 */
namespace Welnolio {
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using System.IO.Compression;
using System.Windows.Threading;
using System.Windows.Markup;
public sealed class Launcher {
public Window Window;
public Catalog catalog;
Settings settings;
/// <summary>
/// Fixed at construction. It switches the portal link and feed defaults, and makes RefreshCatalog
/// keep the local server entry.
/// </summary>
readonly bool owner;
/// <summary>
/// busy is set only inside Run and blocks overlapping actions. refreshing stops status polls from
/// overlapping. updating picks the cancel and close wording. updateExit lets Closing skip the
/// confirmation once the update worker has started.
/// </summary>
bool busy, refreshing, updating, updateExit;
/// <summary>
/// Created at the start of each Run and disposed and nulled in its finally, so code that reads
/// cancel.Token must execute inside Run.
/// </summary>
CancellationTokenSource cancel;
/// <summary>
/// gameLaunchGrace makes music treat the game as running for 30 seconds after a launch request,
/// before its process can be found.
/// </summary>
DispatcherTimer timer, musicTimer, musicSaveTimer; MenuMusic music; DateTime gameLaunchGrace=DateTime.MinValue, catalogFetched=DateTime.MinValue;
/// <summary>
/// The startup quiet refresh. Check and UpdateLauncher await it so they never replace the catalog
/// or ItemsSource at the same time as it does.
/// </summary>
Task catalogTask;
/// <summary>
/// Results of the latest mod check. SelectServer clears it so results for one server are never
/// applied to another.
/// </summary>
List<ModResult> last=new List<ModResult>();
/// <summary>
/// An empty stored game path is filled by auto-detection before the catalog loads.
/// </summary>
public Launcher(bool ownerMode, bool interactive){owner=ownerMode;settings=Data.LoadSettings();if(string.IsNullOrEmpty(settings.gamePath))settings.gamePath=Data.FindGame();catalog=Data.LoadCatalog(owner);
// The window and its named controls come from this resource, so every C<T> lookup below depends on
// names defined there.
using(Stream s=Assembly.GetExecutingAssembly().GetManifestResourceStream("Main.xaml"))Window=(Window)XamlReader.Load(s);
Window.Title="WELNOLIO Launcher "+Data.Version;
Asset("Logo","logo.png",false);Asset("Hero","zone.jpg",true);C<TextBlock>("VersionLabel").Text=Data.Version+" · WINDOWS";
C<TextBox>("NickInput").Text=settings.nickname;C<TextBox>("GameInput").Text=settings.gamePath;C<TextBlock>("NicknameSummary").Text=settings.nickname;
// A one-off snapshot by process name; RefreshStatus repeats it on every poll.
C<TextBlock>("SteamBadge").Text=Process.GetProcessesByName("steam").Length>0?"STEAM · ЗАПУЩЕН":"STEAM · НЕ ЗАПУЩЕН";
C<ComboBox>("ServerSelect").ItemsSource=catalog.servers;
// Subscribed before SelectedItem is set so that the initial selection already fills the server
// panel through SelectServer.
C<ComboBox>("ServerSelect").SelectionChanged+=delegate{SelectServer();};
// The favourite server is chosen if present, otherwise the first server; the selection stays null
// for an empty list.
C<ComboBox>("ServerSelect").SelectedItem=catalog.servers.FirstOrDefault(s=>s.id==settings.favorite) ?? catalog.servers.FirstOrDefault();
B("NavServer",delegate{Page("Server");});B("NavMods",delegate{Page("Mods");});B("NavNews",delegate{Page("News");});B("NavDiagnostics",delegate{Page("Diagnostics");});B("NavSettings",delegate{Page("Settings");});
B("EditNickname",delegate{Page("Settings");});
B("Close",delegate{Window.Close();});B("Minimize",delegate{Window.WindowState=WindowState.Minimized;});
B("Maximize", delegate{Window.WindowState=Window.WindowState==WindowState.Maximized ? WindowState.Normal:WindowState.Maximized;});
C<Border>("TitleBar").MouseLeftButtonDown+=delegate(object sender,MouseButtonEventArgs e){if(e.ClickCount==2) Window.WindowState=Window.WindowState==WindowState.Maximized ? WindowState.Normal:WindowState.Maximized; else Window.DragMove();};
// Toggles: pressing on the current favourite stores an empty id, then SelectServer redraws the
// star label.
B("Favorite",delegate{if(Selected==null)throw new Exception("Выбери сервер.");settings.favorite=settings.favorite==Selected.id?"":Selected.id;Data.SaveSettings(settings);SelectServer();});
B("PortalLink",delegate{Data.OpenWeb(owner?"http://127.0.0.1:24912/":catalog.portalUrl);});
B("SupportLink",delegate{Data.OpenWeb(catalog.supportUrl);});
// Async handlers are attached directly instead of through B; errors are handled by Run inside
// UpdateLauncher.
C<Button>("UpdateLink").Click+=async delegate{await UpdateLauncher();};
C<Button>("LauncherUpdate").Click+=async delegate{await UpdateLauncher();};
C<Button>("PortalLink").IsEnabled=owner || Data.SafeWeb(catalog.portalUrl);C<Button>("SupportLink").IsEnabled=Data.SafeWeb(catalog.supportUrl);
B("SaveSettings",delegate{Save(true);Status("Настройки сохранены.");});
B("FindGame",delegate{string g=Data.FindGame();if(string.IsNullOrEmpty(g))throw new Exception("Steam не сообщил папку DayZ. Выбери DayZ_BE.exe вручную.");C<TextBox>("GameInput").Text=g;});
B("BrowseGame",delegate{OpenFileDialog d=new OpenFileDialog(){Title="Выбери DayZ_BE.exe в установленной DayZ",Filter="DayZ BattlEye|DayZ_BE.exe",CheckFileExists=true};if(d.ShowDialog(Window)==true)C<TextBox>("GameInput").Text=Path.GetDirectoryName(d.FileName);});
B("ExportLogs",delegate{string z=Data.ExportLogs();Status("Архив сохранён: "+z);Process.Start(new ProcessStartInfo("explorer.exe","/select,"+Data.Quote(z)){UseShellExecute=true});});
B("CleanLogs",delegate{if(MessageBox.Show(Window,"Удалить только текстовые журналы DayZ старше 14 дней?","Очистка журналов",MessageBoxButton.YesNo,MessageBoxImage.Question)==MessageBoxResult.Yes)Status("Удалено старых журналов: "+Data.CleanLogs());});
// Only signals the token. Run's finally does the cleanup once the awaited work observes the
// cancellation.
B("CancelTask",delegate{if(cancel!=null)cancel.Cancel();Status(updating?"Обновление лаунчера отменяется…":"Ожидание отменяется. Уже начатая загрузка может продолжиться в Steam.");});
// Ids that parse as unsigned numbers have a workshop page; any other id marks a local build
// component.
B("WorkshopLink",delegate{ModResult r=C<ListView>("ModList").SelectedItem as ModResult;if(r==null)throw new Exception("Выбери мод в списке.");ulong id;if(!ulong.TryParse(r.mod.id,out id))throw new Exception("Это локальный компонент сборки.");Data.OpenWeb("https://steamcommunity.com/sharedfiles/filedetails/?id="+id);});
C<ListView>("ModList").SelectionChanged+=delegate{ModResult r=C<ListView>("ModList").SelectedItem as ModResult;if(r!=null){C<TextBlock>("ModTitle").Text=r.Name;C<TextBlock>("ModDetail").Text=r.Detail;}};
C<Button>("CheckMods").Click+=async delegate{await Run(async ()=>{Page("Mods");await Check();});};
C<Button>("Recheck").Click+=async delegate{await Run(Check);};
// Order matters. Settings are saved first, then the game process is checked, then Check refreshes
// the catalog and mods. The server is re-read after Check because a refresh can replace it. Any
// mod that is not ready aborts the launch and opens the Mods page. For a local server, an empty
// password box falls back to its stored protected password.
C<Button>("Connect").Click+=async delegate{await Run(async ()=>{Save(true);if(Selected==null)throw new Exception("Выбери сервер.");if(!Selected.enabled)throw new Exception(Selected.unavailableReason);if(Data.IsGameRunning())throw new Exception("DayZ уже запущена. Закрой игру перед подключением.");await Check(); Server s=Selected;if(!s.enabled)throw new Exception(s.unavailableReason);if(last.Any(x=>!x.Ready)){Page("Mods");throw new Exception(ModSync.Summary(last));}string password=C<PasswordBox>("ServerPassword").Password;if(string.IsNullOrEmpty(password) && s.local)password=Data.Unprotect(s.protectedPassword);
// The grace period keeps menu music off while the game starts. If Launch throws, the grace is
// reset so music can resume, and the exception still reaches Run.
gameLaunchGrace=DateTime.UtcNow.AddSeconds(30);UpdateMusic();try{Data.Launch(s,settings,last,password);}catch{gameLaunchGrace=DateTime.MinValue;UpdateMusic();throw;}Status("DayZ запускается. Позывной: "+settings.nickname);});};
// Only mods that are neither ready nor waiting for the server are downloaded, one at a time on a
// worker thread, with cancellation checked between mods. A version mismatch is logged and the loop
// moves on. The second Check decides whether the mismatch message still applies.
C<Button>("DownloadMods").Click+=async delegate{await Run(async ()=>{Save(true);if(Selected==null)throw new Exception("Выбери сервер.");if(Selected.local)throw new Exception("Это локальная рабочая сборка. Её файлы обновляются вместе с сервером.");if(Data.IsGameRunning())throw new Exception("Закрой DayZ перед обновлением модов.");await Check();List<Mod> need=last.Where(x=>!x.Ready && !x.WaitingForServer).Select(x=>x.mod).ToList();if(need.Count==0){Status(ModSync.Summary(last));return;}bool mismatch=false;await Task.Run(delegate{using(Steam s=new Steam(settings.gamePath))foreach(Mod m in need){cancel.Token.ThrowIfCancellationRequested();try{s.Download(m,Status,cancel.Token);}catch(ModVersionMismatch ex){mismatch=true;Data.Log(Data.Redact(ex.Message));}}});await Check();if(mismatch&&last.Any(x=>!x.Ready && !x.WaitingForServer))Status("Steam завершил загрузку; свежий каталог проверен. Версии всё ещё различаются: обратитесь в поддержку. Повторная загрузка без изменения версии не поможет.");});};
C<Button>("Diagnose").Click+=async delegate{await Run(async delegate{Save(true);Data.CheckGame(settings.gamePath);string steam=Process.GetProcessesByName("steam").Length>0?"запущен":"не запущен";await Check();C<TextBlock>("DiagnosticResult").Text="DayZ найдена. Steam: "+steam+". "+last.Count(x=>x.Ready)+" / "+last.Count+" модов готовы.";});};
C<Button>("RefreshCatalog").Click+=async delegate{await Run(async delegate{await RefreshCatalog(false);Status("Сводка и каталог обновлены.");});};
C<Button>("Connect").ToolTip="Подключиться к выбранному серверу · F5";
// F5 raises the same Click event, so it passes through Run, but only while the server page is
// visible and Connect is enabled.
Window.PreviewKeyDown+=delegate(object sender,KeyEventArgs e){if(e.Key==Key.F5 && C<FrameworkElement>("ServerPanel").Visibility==Visibility.Visible && C<Button>("Connect").IsEnabled){e.Handled=true;C<Button>("Connect").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));}};
// While busy, and not closing for an update, closing asks first. No keeps the window open; yes
// cancels the running task and lets the close continue.
Window.Closing+=delegate(object sender,CancelEventArgs e){if(busy && ! updateExit){if(MessageBox.Show(Window,updating?"Отменить подготовку обновления и закрыть лаунчер?":"Прервать ожидание и закрыть лаунчер? Загрузки Steam могут продолжиться.","ВОСХОД",MessageBoxButton.YesNo)!=MessageBoxResult.Yes){e.Cancel=true;return;}if(cancel!=null)cancel.Cancel();}
// A pending debounced volume save is written here so the last slider change is not lost.
if(timer!=null)timer.Stop(); if(musicTimer!=null) musicTimer.Stop(); if(musicSaveTimer!=null) {musicSaveTimer.Stop();Data.SaveSettings(settings);} if(music!=null) music.Dispose();};
// Settings store volume as a fraction and the slider as a percentage: 0.35 shows as 35.
settings.musicVolume=MenuMusic.SafeVolume(settings.musicVolume);C<Slider>("MusicVolume").Value=settings.musicVolume*100;UpdateMusic();
if(interactive){music=new MenuMusic();music.Changed=UpdateMusicLabel;
 // Every slider change restarts this timer, so dragging writes settings once, 500 ms after the
 // last move.
 musicSaveTimer=new DispatcherTimer{Interval=TimeSpan.FromMilliseconds(500)};musicSaveTimer.Tick+=delegate{musicSaveTimer.Stop();Data.SaveSettings(settings);};
 // Polling each second lets music react when the game process starts or exits.
 musicTimer=new DispatcherTimer{Interval=TimeSpan.FromSeconds(1)};musicTimer.Tick+=delegate{UpdateMusic();};musicTimer.Start();Window.Loaded+=delegate{UpdateMusic();};}
B("MusicToggle",delegate{settings.musicEnabled=!settings.musicEnabled;UpdateMusic();if(interactive)Data.SaveSettings(settings);});
// A slider value of 35 becomes 0.35, passed through SafeVolume before it is stored.
C<Slider>("MusicVolume").ValueChanged+=delegate(object sender,RoutedPropertyChangedEventArgs<double> e){settings.musicVolume=MenuMusic.SafeVolume(e.NewValue/100);UpdateMusic();if(musicSaveTimer!=null){musicSaveTimer.Stop();musicSaveTimer.Start();}};
News();Page("Server");
// Fits the work area with a 20 px margin: a 1366×728 area gives 1280×708.
if(interactive){Window.Width=Math.Min(1280,SystemParameters.WorkArea.Width-20);Window.Height=Math.Min(840,SystemParameters.WorkArea.Height-20);
timer=new DispatcherTimer{Interval=TimeSpan.FromSeconds(15)};timer.Tick+=async delegate{await RefreshStatus();};timer.Start();Window.Loaded+=async delegate{await RefreshStatus();};
// Stored so that later actions can await it instead of racing it.
Window.Loaded+=delegate { catalogTask=QuietRefresh(); };}

}
/// <summary>
/// The game counts as running during the grace window or while its process exists. The label rounds
/// the percentage: 0.424 shows 42%.
/// </summary>
void UpdateMusic(){bool g=DateTime.UtcNow<gameLaunchGrace || Data.IsGameRunning();if(music!=null)music.SetState(settings.musicEnabled,g,settings.musicVolume);C<TextBlock>("MusicVolumeLabel").Text=Math.Round(settings.musicVolume*100)+"%";UpdateMusicLabel();}
/// <summary>
/// A playback error overrides the label. Otherwise "Пауза" means music is enabled but not currently
/// playing.
/// </summary>
void UpdateMusicLabel(){Button b=C<Button>("MusicToggle");if(music!=null&&music.Error!=null){b.Content="♫ Недоступно";b.ToolTip="Не удалось воспроизвести песню. Остальные функции лаунчера доступны.";return;}b.Content=settings.musicEnabled?(music!=null&&!music.Playing?"♫ Пауза":"♫ Музыка: вкл"):"♫ Музыка: выкл";b.ToolTip="Дитя Отчуждения · громкость в настройках";}
/// <summary>
/// Yields null for a missing name or a different control type, so a chained member access then
/// throws NullReferenceException.
/// </summary>
public T C<T>(string name)where T:class{return Window.FindName(name) as T;}
Server Selected{get{return C<ComboBox>("ServerSelect").SelectedItem as Server;}}
/// <summary>
/// OnLoad caching reads the whole stream during EndInit, so the bitmap outlives the disposed
/// stream; Freeze makes it usable across threads.
/// </summary>
void Asset(string control,string name,bool crop){using(Stream s=Assembly.GetExecutingAssembly().GetManifestResourceStream(name)){BitmapImage b=new BitmapImage();b.BeginInit();b.CacheOption=BitmapCacheOption.OnLoad;b.StreamSource=s;b.EndInit();b.Freeze();
 // Keeps the top 52% of the height: 1920×1080 becomes 1920×561 after truncation.
 BitmapSource source=b;if(crop){var c=new CroppedBitmap(b,new Int32Rect(0,0,b.PixelWidth,(int)(b.PixelHeight*0.52)));c.Freeze();source=c;}C<Image>(control).Source=source;}}
/// <summary>
/// Wraps synchronous handlers so that any exception is logged and shown instead of escaping the
/// event.
/// </summary>
void B(string name,Action action){C<Button>(name).Click+=delegate{try{action();}catch(Exception ex){Error(ex);}};}
/// <summary>
/// The log gets the exception type and a redacted message, while the status bar and dialog show the
/// message unredacted.
/// </summary>
void Error(Exception e){Data.Log(e.GetType().Name+": "+Data.Redact(e.Message));Status(e.Message);MessageBox.Show(Window,e.Message,"ВОСХОД",MessageBoxButton.OK,MessageBoxImage.Information);}
/// <summary>
/// Callable from worker threads because it reposts itself to the dispatcher, which is why the check
/// and download code pass Status as a progress callback.
/// </summary>
public void Status(string s){if(!Window.Dispatcher.CheckAccess()){Window.Dispatcher.BeginInvoke(new Action(delegate{Status(s);}));return;}C<TextBlock>("StatusText").Text=s;}
/// <summary>
/// With validateGame, the stored path is whatever Data.CheckGame returns. Without it, the trimmed
/// text is stored as typed; UpdateLauncher uses this form.
/// </summary>
void Save(bool validateGame=true){settings.nickname=C<TextBox>("NickInput").Text.Trim();settings.gamePath=validateGame?Data.CheckGame(C<TextBox>("GameInput").Text.Trim()):C<TextBox>("GameInput").Text.Trim();Data.SaveSettings(settings);C<TextBlock>("NicknameSummary").Text=settings.nickname;}
/// <summary>
/// Each page needs a "{name}Panel" element and a "Nav{name}" button. An unknown page hides every
/// panel and then throws KeyNotFoundException from the title lookup.
/// </summary>
public void Page(string p){foreach(string name in new[]{"Server","Mods","News","Diagnostics","Settings"}){C<FrameworkElement>(name+"Panel").Visibility=name==p?Visibility.Visible:Visibility.Collapsed;C<Button>("Nav"+name).Background=new SolidColorBrush((Color)ColorConverter.ConvertFromString(name==p?"#35402B":"#151E17"));}
C<TextBlock>("PageTitle").Text = new Dictionary<string,string>{{"Server","С возвращением в Зону."},{"Mods","Снаряжение к выходу."},{"News","Сталкерская сеть."},{"Diagnostics","На связи с поддержкой."},{"Settings","Настройки сталкера."}}[p];
}
/// <summary>
/// Clears the password and last results, and resets online, ping and restart to placeholders until
/// the next RefreshStatus. Connect and DownloadMods stay disabled while busy.
/// </summary>
void SelectServer(){if(Selected==null)return;Server s=Selected;C<PasswordBox>("ServerPassword").Clear();last.Clear();C<ListView>("ModList").ItemsSource=null;C<TextBlock>("ServerName").Text=s.name;C<TextBlock>("ServerDescription").Text=s.description;C<TextBlock>("ConnectionHint").Text=s.enabled? (s.local?"Рабочая сборка на этом ПК · приватный профиль владельца":"Перед подключением проверим моды в Steam"):s.unavailableReason;C<TextBlock>("ModsCount").Text=s.mods.Count.ToString();C<TextBlock>("Map").Text=s.map;C<TextBlock>("Online").Text="— / —";C<TextBlock>("Ping").Text="— мс";C<TextBlock>("Restart").Text="Не задан";C<Button>("Connect").IsEnabled=!busy && s.enabled;C<Button>("Favorite").Content=settings.favorite==s.id ? "★ В избранном" : "☆ В избранное";C<Button>("DownloadMods").IsEnabled=!busy && !s.local;Status(s.enabled?"Готов к проверке подключения.":s.unavailableReason);}
/// <summary>
/// Waits for the startup refresh so portalUrl is current. The endpoint is an absolute path resolved
/// against the portal URL, replacing any path it had. The token is copied first because cancel is
/// nulled when Run finishes. If a folder is returned, the worker starts and updateExit lets Close
/// skip the prompt.
/// </summary>
async Task UpdateLauncher(){if(busy)return;updating=true; try{await Run(async ()=>{if(catalogTask!=null)await catalogTask;cancel.Token.ThrowIfCancellationRequested();Save(false);Page("News");string endpoint=new Uri(new Uri(catalog.portalUrl),"/api/launcher/release/signed").AbsoluteUri;CancellationToken token=cancel.Token;string folder=await Task.Run(()=>SelfUpdate.DownloadAndPrepare(endpoint,owner,Status,token));if(folder!=null){token.ThrowIfCancellationRequested();Status("Файлы проверены. Лаунчер сейчас обновится и откроется снова…");await SelfUpdate.StartWorker(folder,token);updateExit=true;Window.Close();}});} finally{updating=false;}}
/// <summary>
/// The quiet refresh may replace the catalog and reselect a server, so Selected is captured only
/// after it. Save(true) then validates the game path before the worker-thread check runs.
/// </summary>
async Task Check(){if(catalogTask!=null)await catalogTask;await RefreshCatalog(true);if(Selected==null)throw new Exception("Выбери сервер.");var s=Selected;Save(true);last=await Task.Run(()=>Mods.Check(s,settings.gamePath,Status,cancel.Token));C<ListView>("ModList").ItemsSource=last;Status(ModSync.Summary(last));}
/// <summary>
/// Returns at once while busy, so a second click does nothing. Cancellation shows a status message
/// instead of an error dialog.
/// </summary>
async Task Run(Func<Task> f){if(busy)return;busy=true;C<FrameworkElement>("SettingsPanel").IsEnabled=false;C<Button>("Favorite").IsEnabled=false;cancel=new CancellationTokenSource();C<ComboBox>("ServerSelect").IsEnabled=false;C<Button>("CancelTask").Visibility=Visibility.Visible;foreach(string name in new[]{"Connect","CheckMods","Recheck","DownloadMods","Diagnose","RefreshCatalog","UpdateLink","LauncherUpdate"})C<Button>(name).IsEnabled=false;try{try{await f();}catch(OperationCanceledException){Status(updating?"Обновление лаунчера отменено. Текущая версия сохранена.":"Ожидание отменено. Загрузки можно проверить в Steam.");}catch(Exception e){Error(e);}}finally{busy=false;
 // Connect and DownloadMods are re-enabled from the current server's flags. The update buttons
 // follow the same rule that News uses.
 C<FrameworkElement>("SettingsPanel").IsEnabled=true;C<Button>("Favorite").IsEnabled=true;cancel.Dispose();cancel=null;C<ComboBox>("ServerSelect").IsEnabled=true;C<Button>("CancelTask").Visibility=Visibility.Collapsed;foreach(string name in new[]{"CheckMods","Recheck","Diagnose","RefreshCatalog"})C<Button>(name).IsEnabled=true;C<Button>("UpdateLink").IsEnabled=C<Button>("LauncherUpdate").IsEnabled=owner || Data.SafeWeb(catalog.portalUrl);C<Button>("Connect").IsEnabled=Selected!=null && Selected.enabled;C<Button>("DownloadMods").IsEnabled=Selected!=null && !Selected.local;}}
/// <summary>
/// A result is dropped if the selection changed during the query. The countdown prints whole hours
/// from TotalHours, so 27 h 5 min 9 s shows 27:05:09 instead of wrapping at one day.
/// </summary>
async Task RefreshStatus(){if(refreshing||Selected==null)return;refreshing=true;var s=Selected;try{ServerStatus r=await Task.Run(()=>Query.Read(s));if(Selected!=s)return;ShowStatus(r);DateTimeOffset restart;if(DateTimeOffset.TryParse(s.nextRestartUtc,out restart) && restart.UtcDateTime>DateTime.UtcNow){TimeSpan left=restart.UtcDateTime-DateTime.UtcNow;C<TextBlock>("Restart").Text=((int)left.TotalHours).ToString("00")+left.ToString("\\:mm\\:ss");}else C<TextBlock>("Restart").Text="Не задан";C<TextBlock>("SteamBadge").Text=Process.GetProcessesByName("steam").Length>0?"STEAM · ЗАПУЩЕН":"STEAM · НЕ ЗАПУЩЕН";}finally{refreshing=false;}}
public void ShowStatus(ServerStatus r){C<TextBlock>("Online").Text=r.online?r.players+" / "+r.maxPlayers:"— / —";C<TextBlock>("Ping").Text=r.online?r.ping+" мс":"— мс";C<TextBlock>("FooterStatus").Text=r.online?"СЕРВЕР ОТВЕЧАЕТ · "+Selected.host+":"+Selected.port:r.detail;}
/// <summary>
/// Each news entry becomes a card of date, title and text styled with the window's Card resource.
/// </summary>
void News(){StackPanel panel=C<StackPanel>("NewsItems");panel.Children.Clear();foreach(News n in catalog.news){StackPanel item=new StackPanel();item.Children.Add(new TextBlock{Text=n.date,Foreground=new SolidColorBrush(Color.FromRgb(197,163,99)),FontSize=11});item.Children.Add(new TextBlock{Text=n.title,FontSize=21,Margin=new Thickness(0,10,0,10)});item.Children.Add(new TextBlock{Text=n.text,Foreground=new SolidColorBrush(Color.FromRgb(160,171,151)),FontSize=14,LineHeight=22});panel.Children.Add(new Border{Style=Window.FindResource("Card") as Style,Margin=new Thickness(0,0,0,14),Child=item});}
// The button names the catalog version only when SelfUpdate.Newer ranks it above the installed
// one.
C<TextBlock>("UpdateInfo").Text="Установлена версия "+Data.Version+". Версия в каталоге: "+catalog.latestVersion+". Архив обновления проверяется по цифровой подписи и SHA256. Нажми «Обновить лаунчер»: новая версия установится и откроется автоматически. Позывной, путь к DayZ и остальные настройки сохраняются.";C<Button>("UpdateLink").IsEnabled=!busy && (owner || Data.SafeWeb(catalog.portalUrl));C<Button>("LauncherUpdate").IsEnabled=C<Button>("UpdateLink").IsEnabled;C<Button>("LauncherUpdate").Content=SelfUpdate.Newer(catalog.latestVersion,Data.Version)?"Обновить до "+catalog.latestVersion:"Обновить лаунчер";}
/// <summary>
/// A feed.json in the data root replaces the default address whenever its "url" value is non-empty.
/// </summary>
string FeedUrl(){string url=owner?"http://127.0.0.1:24912/api/launcher/signed":"";string path=Path.Combine(Data.Root,"feed.json");if(File.Exists(path)){var d=Data.Read<Dictionary<string,string>>(path);if(d.ContainsKey("url")&&!string.IsNullOrEmpty(d["url"]))url=d["url"];}return url;}
/// <summary>
/// Quiet calls skip an unchanged revision, while manual refreshes always rebuild. In owner mode,
/// the local server from the current catalog is put back first. Selection falls back from the
/// current server to the favourite to the first. Replacing ItemsSource triggers SelectServer, which
/// clears the last mod results; a typed password is put back when the same server is selected again.
/// </summary>
async Task RefreshCatalog(bool quiet){string url=FeedUrl();if(!Data.SafeWeb(url)){if(quiet)return;throw new Exception("Публичный адрес сводок ещё не настроен.");}Catalog updated=await Task.Run(()=>Fetch(url));Data.Validate(updated,false);catalogFetched=DateTime.UtcNow;if(updated.revision==catalog.revision && quiet)return;if(owner){var existingOwnerServer=catalog.servers.FirstOrDefault(s=>s.local);if(existingOwnerServer!=null)updated.servers.Insert(0,existingOwnerServer);}string keep=Selected!=null?Selected.id:settings.favorite,password=C<PasswordBox>("ServerPassword").Password;catalog=updated;C<ComboBox>("ServerSelect").ItemsSource=catalog.servers;C<ComboBox>("ServerSelect").SelectedItem=catalog.servers.FirstOrDefault(s=>s.id==keep) ?? catalog.servers.FirstOrDefault(s=>s.id==settings.favorite) ?? catalog.servers.FirstOrDefault();if(Selected!=null&&Selected.id==keep)C<PasswordBox>("ServerPassword").Password=password;News();}
/// <summary>
/// Swallows and logs failures, so awaiting catalogTask in Check and UpdateLauncher does not rethrow
/// startup refresh errors.
/// </summary>
async Task QuietRefresh(){try{await RefreshCatalog(true);}catch(Exception e){Data.Log("Catalog refresh: "+Data.Redact(e.Message));}}
static Catalog Fetch(string url){return SignedUpdates.FetchCatalog(url);}
/// <summary>
/// Lays out both the window and AppRoot at a fixed 1280×840 without showing the window. It then
/// renders AppRoot at 96 DPI and writes it as a PNG to the given path.
/// </summary>
public void Render(string output){Window.Width=1280;Window.Height=840;Window.Measure(new Size(1280,840));Window.Arrange(new Rect(0,0,1280,840));Window.UpdateLayout();var view=C<Grid>("AppRoot");view.Measure(new Size(1280,840));view.Arrange(new Rect(0,0,1280,840));view.UpdateLayout();RenderTargetBitmap bitmap=new RenderTargetBitmap(1280,840,96,96,PixelFormats.Pbgra32);bitmap.Render(view);PngBitmapEncoder encoder=new PngBitmapEncoder();encoder.Frames.Add(BitmapFrame.Create(bitmap));using(FileStream stream=File.Create(output))encoder.Save(stream);}
}
}
