/*
 * Installs a new version of the launcher in place, with rollback if anything fails. A signed
 * release manifest and zip are downloaded and checked, then extracted into a per-job folder under
 * the user root, together with a job.json record and a copy of the running executable as host.exe.
 * That copy runs as a separate worker process. The worker waits for the old launcher to exit,
 * backs up and replaces each file in Files, starts the new version and waits for it to write
 * ack.json. A marker file in the install folder, pointing at the job folder, exists only while
 * files may be half-replaced. On the next start, Startup uses it to run the worker in recovery
 * mode, which commits or rolls back.
 */
using System; using System.Collections.Generic; using System.Diagnostics; using System.IO; using System.IO.Compression; using System.Linq; using System.Net; using System.Reflection; using System.Security.Cryptography; using System.Text; using System.Text.RegularExpressions; using System.Threading; using System.Threading.Tasks; using System.Windows;
namespace Welnolio{public static class SelfUpdate{public const string Executable="WELNOLIO Launcher.exe";const string Marker=".welnolio-update.json";const long MaxExpanded=256L*1024*1024;public static readonly string[] Files=new[]{Executable,"WELNOLIO Launcher.exe.config","catalog.json","catalog.signed.json","feed.json","README.txt","assets/menu-theme.mp3"};
/// <summary>
/// Trailing separators are trimmed so that a folder with and without a final backslash compares
/// equal in Same.
/// </summary>
static string Full(string p){return Path.GetFullPath(p).TrimEnd(Path.DirectorySeparatorChar);}
static bool Same(string a,string b){return string.Equals(Full(a),Full(b),StringComparison.OrdinalIgnoreCase);}
/// <summary>
/// Names in Files use forward slashes, as in zip entries, so they are converted before joining,
/// e.g. "assets/menu-theme.mp3" becomes assets\menu-theme.mp3 under root.
/// </summary>
static string At(string root,string name){return Path.Combine(root,name.Replace('/',Path.DirectorySeparatorChar));}
/// <summary>
/// Walks from the full path up through every ancestor to the drive root and throws if any existing
/// entry is a reparse point. Entries that do not exist yet are skipped, so this can be called
/// before a folder is created.
/// </summary>
static void NoLinks(string p){for(var x=Path.GetFullPath(p);!string.IsNullOrEmpty(x);x=Path.GetDirectoryName(x))if((File.Exists(x)||Directory.Exists(x))&&(File.GetAttributes(x)&FileAttributes.ReparsePoint)!=0)throw new IOException("Папка обновления содержит ссылку. Перенеси лаунчер в обычную папку.");}
/// <summary>
/// Accepts only a rooted local path, not a UNC share and not a bare drive root, that already holds
/// the launcher executable. Each file the update will touch must also be free of links.
/// </summary>
static void Target(string target){if(!Path.IsPathRooted(target)||target.StartsWith(@"\\",StringComparison.Ordinal)||Same(target,Path.GetPathRoot(target)))throw new IOException("Недопустимая папка лаунчера.");NoLinks(target);if(!File.Exists(At(target,Executable)))throw new IOException("Не найден установленный лаунчер.");foreach(var f in Files)NoLinks(At(target,f));}
static void AtomicText(string path,object value){Data.Write(path,value);}
/// <summary>
/// Writes to a uniquely named temp file beside dest, flushes it to disk, then swaps it in with
/// File.Replace, or a move when dest is new. A crash therefore leaves either the old or the new
/// file at dest. The finally block removes the temp file if the swap did not happen.
/// </summary>
static void CopyAtomic(string source,string dest){NoLinks(dest);Directory.CreateDirectory(Path.GetDirectoryName(dest));var temp=dest+".update-"+Guid.NewGuid().ToString("N");try{using(var input=File.OpenRead(source))using(var output=new FileStream(temp,FileMode.CreateNew,FileAccess.Write,FileShare.None)){input.CopyTo(output);output.Flush(true);}if(File.Exists(dest))File.Replace(temp,dest,null);else File.Move(temp,dest);}finally{if(File.Exists(temp))File.Delete(temp);}}
static Version FileVersion(string p){return new Version(FileVersionInfo.GetVersionInfo(p).FileVersion);}
static Version Normalize(Version v){return new Version(v.Major,v.Minor,Math.Max(0,v.Build),Math.Max(0,v.Revision));}
/// <summary>
/// Returns false when either string fails to parse, so a malformed version never counts as newer.
/// </summary>
public static bool Newer(string candidate,string current){Version a,b;return Version.TryParse(candidate,out a)&&Version.TryParse(current,out b)&&Normalize(a)>Normalize(b);}
/// <summary>
/// Comparing the start time as well as the pid keeps a reused pid from being taken for the original
/// process. GetProcessById throws ArgumentException when no such process exists.
/// </summary>
static bool Alive(int pid,long start){try{using(var p=Process.GetProcessById(pid))return !p.HasExited&&p.StartTime.ToUniversalTime().Ticks==start;}catch(ArgumentException){return false;}}
/// <summary>
/// Reloads and revalidates job.json on every use. The id must be a 32-hex-digit GUID, and the
/// folder must be exactly userRoot\Updates\id. The target must pass Target. The file list must name
/// each entry of Files once, since equal counts plus equal sorted sequences rule out duplicates.
/// Hashes must be 64 lowercase hex digits, with before allowed to be null.
/// </summary>
static UpdateJob Load(string folder){NoLinks(folder);var j=Data.Read<UpdateJob>(At(folder,"job.json"));Guid g;if(j==null||!Guid.TryParseExact(j.id,"N",out g)||!Same(folder,At(At(j.userRoot,"Updates"),j.id))||!Path.IsPathRooted(j.userRoot))throw new IOException("Неверная запись обновления.");Target(j.target);if(j.files==null||j.files.Count!=Files.Length||!j.files.Select(x=>x.name).OrderBy(x=>x).SequenceEqual(Files.OrderBy(x=>x))||j.files.Any(x=>!HashText(x.after)||(x.before!=null&&!HashText(x.before))))throw new IOException("Неверный список файлов обновления.");return j;}
static bool HashText(string s){return Regex.IsMatch(s??"","^[a-f0-9]{64}$");}
static void Save(string folder,UpdateJob j){AtomicText(At(folder,"job.json"),j);}
/// <summary>
/// A null hash means the file must not exist; this is how files absent before the update are
/// tracked.
/// </summary>
static bool Match(string file,string hash){return hash==null?!File.Exists(file):File.Exists(file)&&Data.Hash(file)==hash;}
static bool NewFilesMatch(UpdateJob j){return j.files.All(f=>Match(At(j.target,f.name),f.after));}
/// <summary>
/// Repeats the download checks against the stored signed release before anything is installed. Each
/// named entry in package.zip is then hashed and compared with both the recorded after hash and the
/// extracted payload copy. Tampering with the job folder after preparation stops the install.
/// </summary>
static void VerifyPackage(string folder,UpdateJob j){var r=SignedUpdates.ReleaseText(File.ReadAllText(At(folder,"release.signed.json"),Encoding.UTF8));var zip=At(folder,"package.zip");if(r.version!=j.version||new FileInfo(zip).Length!=r.size||Data.Hash(zip)!=r.sha256)throw new IOException("Архив обновления повреждён.");using(var a=ZipFile.OpenRead(zip))foreach(var f in j.files){var e=a.GetEntry(f.name);if(e==null||e.Length>MaxExpanded)throw new IOException("Неполный архив обновления.");string h;using(var sha=new SHA256Cng())using(var s=e.Open())h=BitConverter.ToString(sha.ComputeHash(s)).Replace("-","").ToLowerInvariant();if(h!=f.after||!Match(At(At(folder,"payload"),f.name),h))throw new IOException("Файлы обновления изменились: "+f.name);}}
/// <summary>
/// The first pass only validates the archive. Every entry must be one of Files, matched
/// case-sensitively. No name may repeat, even differing only in case. Sizes must fit, and an empty
/// "assets/" directory entry is tolerated. The second pass writes files with CreateNew and counts
/// the actual bytes. It fails if a stream yields more or fewer bytes than the entry declares, so a
/// lying header cannot exceed the size cap.
/// </summary>
public static void Extract(string zip,string destination){if(Directory.Exists(destination)&&Directory.EnumerateFileSystemEntries(destination).Any())throw new IOException("Папка распаковки должна быть пустой.");NoLinks(destination);Directory.CreateDirectory(destination);using(var a=ZipFile.OpenRead(zip)){var set=new HashSet<string>(StringComparer.OrdinalIgnoreCase);long expanded=0;foreach(var e in a.Entries){if(e.FullName=="assets/"&&e.Length==0)continue;if(!Files.Contains(e.FullName,StringComparer.Ordinal)||!set.Add(e.FullName)||e.Length<0||e.Length>MaxExpanded||(expanded+=e.Length)>MaxExpanded)throw new IOException("Недопустимое содержимое архива обновления.");}if(set.Count!=Files.Length)throw new IOException("В архиве отсутствуют файлы лаунчера.");foreach(var e in a.Entries){if(e.FullName=="assets/")continue;var f=At(destination,e.FullName);Directory.CreateDirectory(Path.GetDirectoryName(f));using(var s=e.Open())using(var o=new FileStream(f,FileMode.CreateNew,FileAccess.Write,FileShare.None)){var b=new byte[64*1024];long n=0;int r;while((r=s.Read(b,0,b.Length))>0){n+=r;if(n>e.Length)throw new IOException("Неверный размер распакованного файла.");o.Write(b,0,r);}if(n!=e.Length)throw new IOException("Файл обновления обрезан.");o.Flush(true);}}}}
/// <summary>
/// Checks the release before writing anything. It must be newer than the installed executable's
/// file version, no earlier update may be pending, and the zip must match the signed size and hash.
/// The extracted executable must carry the signed version, and the bundled catalog must verify and
/// validate. Before and after hashes are recorded for each file in Files.
/// </summary>
public static string Prepare(string zip,string signedRelease,string target,bool owner){Target(target);var release=SignedUpdates.ReleaseText(signedRelease);if(!Newer(release.version,FileVersion(At(target,Executable)).ToString()))throw new IOException("Уже установлена последняя версия лаунчера.");if(File.Exists(At(target,Marker)))throw new IOException("Сначала заверши предыдущее обновление, перезапустив лаунчер.");if(new FileInfo(zip).Length!=release.size||Data.Hash(zip)!=release.sha256)throw new IOException("Архив обновления повреждён.");var root=At(Data.UserRoot,"Updates");var folder=At(root,Guid.NewGuid().ToString("N"));NoLinks(folder);Directory.CreateDirectory(folder);var p=Process.GetCurrentProcess();var j=new UpdateJob{id=Path.GetFileName(folder),target=Full(target),userRoot=Full(Data.UserRoot),version=release.version,state="prepared",owner=owner,parentPid=p.Id,parentStart=p.StartTime.ToUniversalTime().Ticks};File.Copy(zip,At(folder,"package.zip"));File.WriteAllText(At(folder,"release.signed.json"),signedRelease,new UTF8Encoding(false));var payload=At(folder,"payload");Extract(At(folder,"package.zip"),payload);if(Normalize(FileVersion(At(payload,Executable)))!=Normalize(new Version(release.version)))throw new IOException("Версия программы не совпадает с подписанным выпуском.");var cat=SignedUpdates.Verify<Catalog>(File.ReadAllText(At(payload,"catalog.signed.json"),Encoding.UTF8),"catalog",ManifestTrust.MinimumSequence);Data.Validate(cat.data,false);foreach(var n in Files){var current=At(target,n);j.files.Add(new UpdateFile{name=n,before=File.Exists(current)?Data.Hash(current):null,after=Data.Hash(At(payload,n))});}foreach(var d in new[]{target,At(target,"assets")}){Directory.CreateDirectory(d);var w=At(d,".welnolio-write-"+j.id);try{File.WriteAllText(w,"check");File.Copy(w,w+".new");File.Replace(w+".new",w,null);}finally{if(File.Exists(w))File.Delete(w);if(File.Exists(w+".new"))File.Delete(w+".new");}}File.Copy(Assembly.GetExecutingAssembly().Location,At(folder,"host.exe"));var cfg=Assembly.GetExecutingAssembly().Location+".config";if(File.Exists(cfg))File.Copy(cfg,At(folder,"host.exe.config"));j.hostHash=Data.Hash(At(folder,"host.exe"));Save(folder,j);return folder;}
/// <summary>
/// Returns null when no newer version exists, otherwise the prepared job folder. The zip URL is
/// resolved relative to the endpoint. Redirects are disabled, so any status other than 200, a
/// redirect included, is rejected. The downloaded zip is deleted in every case, because Prepare
/// keeps its own copy.
/// </summary>
public static string DownloadAndPrepare(string endpoint,bool owner,Action<string> status,CancellationToken token){status("Проверяем обновление лаунчера…");var manifest=SignedUpdates.FetchText(endpoint);token.ThrowIfCancellationRequested();var release=SignedUpdates.ReleaseText(manifest);if(!Newer(release.version,Data.Version)){status("Установлена последняя версия лаунчера — "+Data.Version+".");return null;}var uri=new Uri(new Uri(endpoint),release.url);if(!Data.SafeWeb(uri.AbsoluteUri))throw new IOException("Недопустимый адрес обновления.");var downloads=At(Data.UserRoot,"Downloads");NoLinks(downloads);Directory.CreateDirectory(downloads);var zip=At(downloads,"launcher-"+Guid.NewGuid().ToString("N")+".zip");try{ServicePointManager.SecurityProtocol=SecurityProtocolType.Tls12;var request=(HttpWebRequest)WebRequest.Create(uri);request.AllowAutoRedirect=false;request.Timeout=30000;request.ReadWriteTimeout=30000;using(token.Register(request.Abort))using(var response=(HttpWebResponse)request.GetResponse()){using(var input=response.GetResponseStream())using(var output=new FileStream(zip,FileMode.CreateNew,FileAccess.Write,FileShare.None)){if(response.StatusCode!=HttpStatusCode.OK||(response.ContentLength>=0&&response.ContentLength!=release.size))throw new IOException("Размер обновления не совпадает с манифестом.");var buffer=new byte[64*1024];int read,lastPercent=-1;while((read=input.Read(buffer,0,buffer.Length))>0){token.ThrowIfCancellationRequested();if(output.Length+read>release.size)throw new IOException("Архив больше ожидаемого размера.");output.Write(buffer,0,read);int percent=(int)(output.Length*100/release.size);if(percent/5!=lastPercent){lastPercent=percent/5;status($"Обновление {release.version}: загрузка {percent}%. Настройки будут сохранены.");}}output.Flush(true);}}token.ThrowIfCancellationRequested();status("Проверяем файлы и готовим установку "+release.version+"…");var result=Prepare(zip,manifest,Data.Root,owner);token.ThrowIfCancellationRequested();return result;}catch(WebException){token.ThrowIfCancellationRequested();throw;}finally{if(File.Exists(zip))File.Delete(zip);}}
/// <summary>
/// Starts host.exe as the worker and polls for up to 20 seconds (200 × 100 ms). Success means
/// ready.json names that same process and it is still running. On failure, timeout or cancellation,
/// an abort file is written, which makes a worker still in WaitForParent give up.
/// </summary>
public static async Task StartWorker(string folder,CancellationToken token){var job=Load(folder);if(Data.Hash(At(folder,"host.exe"))!=job.hostHash)throw new IOException("Программа обновления изменена.");var helper=new ProcessStartInfo(At(folder,"host.exe"),"--apply-launcher-update "+Data.Quote(folder)){UseShellExecute=false,CreateNoWindow=true,WorkingDirectory=folder};using(var process=Process.Start(helper)){try{for(int i=0;i<200;i++){token.ThrowIfCancellationRequested();var ready=At(folder,"ready.json");if(File.Exists(ready)){var r=Data.Read<UpdateWorker>(ready);if(r.pid==process.Id&&Alive(r.pid,r.start))return;}if(process.HasExited)throw new IOException("Не удалось начать установку. "+(File.Exists(At(folder,"worker-error.txt"))?File.ReadAllText(At(folder,"worker-error.txt")):"Прежняя версия сохранена."));await Task.Delay(100,token);}throw new IOException("Программа обновления не ответила. Прежняя версия сохранена.");}catch{File.WriteAllText(At(folder,"abort"),"cancelled");throw;}}}
/// <summary>
/// Waits up to 120 seconds (1200 × 100 ms) for the launcher that prepared the job to exit, since
/// its files cannot be replaced while it runs.
/// </summary>
static void WaitForParent(string folder,UpdateJob j){for(int i=0;i<1200;i++){if(File.Exists(At(folder,"abort")))throw new OperationCanceledException();if(!Alive(j.parentPid,j.parentStart))return;Thread.Sleep(100);}throw new IOException("Лаунчер не закрылся. Установка отменена.");}
/// <summary>
/// The order matters. Every current file must still match its before hash, and every backup is
/// written and verified, before the state becomes installing and the marker is created. Only then
/// are files replaced one at a time, each rechecked just before it is copied. Any failure after the
/// marker exists triggers Rollback and rethrows. afterWrite receives the count of files written so
/// far.
/// </summary>
public static void InstallFiles(string folder,Action<int> afterWrite){var j=Load(folder);VerifyPackage(folder,j);foreach(var f in j.files){var current=At(j.target,f.name);if(!Match(current,f.before))throw new IOException("Файлы лаунчера изменились во время подготовки: "+f.name);}foreach(var f in j.files){if(f.before!=null){var backup=At(At(folder,"backup"),f.name);Directory.CreateDirectory(Path.GetDirectoryName(backup));File.Copy(At(j.target,f.name),backup,true);if(Data.Hash(backup)!=f.before)throw new IOException("Не удалось проверить резервную копию.");}}j.state="installing";Save(folder,j);AtomicText(At(j.target,Marker),new Dictionary<string,string>{{"job",folder}});try{int n=0;foreach(var f in j.files){if(!Match(At(j.target,f.name),f.before))throw new IOException("Файл изменён другой программой: "+f.name);CopyAtomic(At(At(folder,"payload"),f.name),At(j.target,f.name));if(afterWrite!=null)afterWrite(++n);}if(!NewFilesMatch(j))throw new IOException("Проверка установленных файлов не пройдена.");j.state="launching";Save(folder,j);}catch{Rollback(folder);throw;}}
/// <summary>
/// The marker is deleted only when it points at this job folder, so one job cannot clear another
/// job's marker.
/// </summary>
static void RemoveMarker(UpdateJob j,string folder){var marker=At(j.target,Marker);if(File.Exists(marker)&&Same(Data.Read<Dictionary<string,string>>(marker)["job"],folder))File.Delete(marker);}
/// <summary>
/// All backups are verified before any file is touched. A file that matches neither its before nor
/// its after hash was changed by something else. Rollback then stops and reports the folder,
/// keeping the backups. Otherwise each changed file is restored from backup, or deleted if it did
/// not exist before.
/// </summary>
public static void Rollback(string folder){var j=Load(folder);j.state="restoring";Save(folder,j);foreach(var f in j.files){if(f.before!=null&&!Match(At(At(folder,"backup"),f.name),f.before))throw new IOException("Резервная копия повреждена; автоматическое восстановление остановлено.");}foreach(var f in j.files){var current=At(j.target,f.name);if(!Match(current,f.before)){if(File.Exists(current)&&!Match(current,f.after))throw new IOException("Файл изменён другой программой: "+f.name+". Резервная копия сохранена: "+folder);if(f.before!=null)CopyAtomic(At(At(folder,"backup"),f.name),current);else if(File.Exists(current))File.Delete(current);}}j.state="rolled-back";Save(folder,j);RemoveMarker(j,folder);}
/// <summary>
/// Completes only if the installed files still match the new hashes, then clears the marker.
/// </summary>
static void Commit(string folder){var j=Load(folder);if(!NewFilesMatch(j))throw new IOException("Установленная версия изменилась.");j.state="complete";Save(folder,j);RemoveMarker(j,folder);}
/// <summary>
/// The owner flag from the job is passed on to the relaunched launcher.
/// </summary>
static Process Launch(UpdateJob j,string args){return Process.Start(new ProcessStartInfo(At(j.target,Executable),args+(j.owner?" --owner":"")){UseShellExecute=false,WorkingDirectory=j.target});}
/// <summary>
/// ack.json is written by Acknowledge in the new version. It must name this job's id and version to
/// count.
/// </summary>
static bool Ack(string folder,UpdateJob j){var p=At(folder,"ack.json");if(!File.Exists(p))return false;var a=Data.Read<Dictionary<string,string>>(p);return a["id"]==j.id&&a["version"]==j.version;}
/// <summary>
/// Runs inside host.exe from the job folder and refuses to run from anywhere else. A per-job named
/// mutex lets only one worker act. A second worker exits with 0, and an abandoned mutex is treated
/// as acquired.
/// </summary>
public static int Worker(string folder,bool recovery){UpdateJob j=null;Process launched=null;try{j=Load(folder);Data.UserRoot=j.userRoot;if(!Same(AppDomain.CurrentDomain.BaseDirectory,folder)||Data.Hash(At(folder,"host.exe"))!=j.hostHash)throw new IOException("Неверная программа установки.");bool owns;using(var m=new Mutex(false,@"Local\WELNOLIOUpdate_"+j.id)){try{owns=m.WaitOne(0);}catch(AbandonedMutexException){owns=true;}if(!owns)return 0;try{if(!recovery)VerifyPackage(folder,j);var me=Process.GetCurrentProcess();AtomicText(At(folder,"ready.json"),new UpdateWorker{pid=me.Id,start=me.StartTime.ToUniversalTime().Ticks});if(recovery){Thread.Sleep(1500);if(j.state=="complete"||(j.state=="launching"&&Ack(folder,j)&&NewFilesMatch(j)))Commit(folder);else Rollback(folder);Launch(j,"--update-result "+Data.Quote(folder));return 0;}WaitForParent(folder,j);InstallFiles(folder,null);launched=Launch(j,"--update-complete "+Data.Quote(folder));for(int i=0;i<900;i++){if(Ack(folder,j)){Commit(folder);return 0;}if(launched.HasExited)throw new IOException("Новая версия не смогла открыться.");Thread.Sleep(100);}throw new IOException("Новая версия не подтвердила запуск.");}finally{m.ReleaseMutex();}}}catch(Exception ex){try{File.WriteAllText(At(folder,"worker-error.txt"),ex.Message,new UTF8Encoding(false));if(j!=null&&File.Exists(At(j.target,Marker))){if(launched!=null&&!launched.HasExited){launched.Kill();launched.WaitForExit(10000);}Exception last=null;for(int i=0;i<20;i++){try{Rollback(folder);last=null;break;}catch(Exception rollbackError){last=rollbackError;Thread.Sleep(500);}}if(last!=null)throw last;Launch(j,"--update-result "+Data.Quote(folder));}else if(j!=null&&!Alive(j.parentPid,j.parentStart)&&!File.Exists(At(folder,"abort")))Launch(j,"--update-result "+Data.Quote(folder));}catch(Exception rollbackError){File.AppendAllText(At(folder,"worker-error.txt"),"\nВосстановление: "+rollbackError.Message);}return 1;}finally{if(launched!=null)launched.Dispose();}}
/// <summary>
/// Returns true after telling the user a worker is still running or after starting a recovery
/// worker, and false when nothing is pending. With --update-complete the job must be in launching
/// state with the new files in place. With --update-result the code goes on to the marker check, so
/// an unfinished job is still recovered.
/// </summary>
public static bool Startup(string[] args){bool complete=args.Contains("--update-complete"),result=args.Contains("--update-result");if(complete||result){int i=Array.IndexOf(args,complete?"--update-complete":"--update-result");if(i+1>=args.Length)throw new IOException("Не указан журнал обновления.");var job=Load(args[i+1]);if(!Same(job.target,Data.Root))throw new IOException("Журнал относится к другой установке.");Data.UserRoot=job.userRoot;if(complete&&(job.state!="launching"||!NewFilesMatch(job)))throw new IOException("Установка не завершена.");if(complete)return false;}var marker=At(Data.Root,Marker);if(!File.Exists(marker))return false;NoLinks(marker);var folder=Data.Read<Dictionary<string,string>>(marker)["job"];var j=Load(folder);if(!Same(j.target,Data.Root))throw new IOException("Некорректная запись восстановления.");var ready=At(folder,"ready.json");if(File.Exists(ready)){var r=Data.Read<UpdateWorker>(ready);if(Alive(r.pid,r.start)){MessageBox.Show("Обновление ещё устанавливается. Лаунчер откроется автоматически.","ВОСХОД");return true;}}if(Data.Hash(At(folder,"host.exe"))!=j.hostHash)throw new IOException("Не удалось проверить программу восстановления.");Process.Start(new ProcessStartInfo(At(folder,"host.exe"),"--recover-launcher-update "+Data.Quote(folder)){UseShellExecute=false,CreateNoWindow=true,WorkingDirectory=folder});return true;}
/// <summary>
/// --update-complete writes ack.json, which the waiting worker polls through Ack before it commits.
/// --update-result only reports whether the job completed or was rolled back.
/// </summary>
public static void Acknowledge(string[] args,Action<string> status){if(!args.Contains("--update-complete")&&!args.Contains("--update-result"))return;var complete=args.Contains("--update-complete");var index=Array.IndexOf(args,complete?"--update-complete":"--update-result");var folder=args[index+1];var j=Load(folder);if(complete){if(!Same(j.target,Data.Root)||!NewFilesMatch(j))throw new IOException("Не удалось подтвердить установку.");AtomicText(At(folder,"ack.json"),new Dictionary<string,string>{{"id",j.id},{"version",j.version}});status("Лаунчер обновлён до "+Data.Version+". Все настройки сохранены.");}else status(j.state=="complete"?"Обновление лаунчера завершено.":"Обновление не установилось. Предыдущая версия восстановлена; настройки сохранены.");}
}}
