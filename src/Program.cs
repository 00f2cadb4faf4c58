/*
 * Main picks one startup mode from the command-line switches, checked in order: the launcher
 * update worker or its recovery, the audio probe, the self-test, owner password protection, the
 * probe, offscreen rendering, and otherwise the normal launcher window. The classes after Program
 * are plain data with field defaults for the catalog, servers, mods, expected files, settings and
 * server status. A failure at any step is logged and returns 1. It shows a message box only with
 * no arguments or with interactive --owner; otherwise the trace goes to last-error.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.Compression;
using WpfPoint = System.Windows.Point;

namespace Welnolio {
/// <summary>
/// For --protect-owner, the last argument names a file, and the multiline regex takes the quoted
/// value of a line such as password = "abc". With no match, owner.json is written back with no
/// change.
/// </summary>
public static class Program{static Mutex instance;[STAThread] public static int Main(string[] args){try{if(args.Length==2&&args[0]=="--apply-launcher-update")return SelfUpdate.Worker(args[1],false);if(args.Length==2&&args[0]=="--recover-launcher-update")return SelfUpdate.Worker(args[1],true);if(args.Contains("--audio-probe"))return MusicProbe.Run(args.Last());if(args.Contains("--self-test"))return Tests.Run(args.Last());if(args.Contains("--protect-owner")){var path=Path.Combine(Data.Root,"owner.json");var current=Data.Read<Server>(path);var match=Regex.Match(File.ReadAllText(args.Last()),"(?m)^password\\s*=\\s*\"([^\"]*)\"");if(match.Success)current.protectedPassword=Data.Protect(match.Groups[1].Value);Data.Write(path,current);return 0;}
// Update startup is skipped for --probe and --render. A true result from it ends the process with
// exit code 0.
if(!args.Contains("--probe")&&!args.Contains("--render")&&SelfUpdate.Startup(args))return 0;bool owner=args.Contains("--owner")||!string.IsNullOrEmpty(Data.OwnerProfilePath());
if(args.Contains("--probe"))return Tests.Probe(args.Last(),owner);
// The static field keeps the mutex alive for the whole process. A second interactive launch shows
// a message and exits with 0, but render runs skip the check.
if(!args.Contains("--render")){instance=new Mutex(true,@"Local\WELNOLIOLauncher",out bool owned);if(!owned){MessageBox.Show("WELNOLIO Launcher уже открыт. Найди его на панели задач.","WELNOLIO Launcher");return 0;}}
// Acknowledge runs only after the window's first render, when launch.Status can be passed.
var app=new System.Windows.Application();var launch=new Launcher(owner,!args.Contains("--render"));launch.Window.ContentRendered+=delegate{SelfUpdate.Acknowledge(args,launch.Status);};
// Render mode shows the first catalog server, so an empty list throws and ends in the catch with
// 1. It writes to the path given as the last argument.
if(args.Contains("--render")){var s=launch.catalog.servers.First();launch.ShowStatus(Query.Read(s));if(args.Contains("--news"))launch.Page("News");if(args.Contains("--settings"))launch.C<Button>("NavSettings").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));launch.Render(args.Last());return 0;}
Data.Log("Executable: "+Assembly.GetExecutingAssembly().Location);Data.Log("Started "+Data.Version+(owner?" owner":" public"));return app.Run(launch.Window);
}catch(Exception ex){Data.Log("Startup: "+Data.Redact(ex.ToString()));if(args.Length==0||(args.Contains("--owner")&&!args.Contains("--probe")&&!args.Contains("--render")))MessageBox.Show(ex.Message,"WELNOLIO Launcher",MessageBoxButton.OK,MessageBoxImage.Hand);else{var path=Path.Combine(Data.UserRoot,"last-error.txt");Directory.CreateDirectory(Data.UserRoot);File.WriteAllText(path,ex.ToString());}return 1;}}}

public class Catalog{public int schema=1;public string revision="";public string latestVersion="0.1.0";public string updateUrl="";public string portalUrl="";public string supportUrl="";public List<Server> servers=new List<Server>();public List<News> news=new List<News>();}
public class News{public string date="";public string title="";public string text="";}
/// <summary>
/// ToString returns name, so controls that show a Server display its name.
/// </summary>
public class Server{public bool enabled;public bool local;public override string ToString(){return name;}public string id="";public string name="";public string description="";public string host="";public int port=2302;public int queryPort=27016;public string map="Pripyat";public string unavailableReason="";public string nextRestartUtc="";public List<Mod> mods=new List<Mod>();public string protectedPassword="";}
public class Mod{public string id="";public string name="";public string path="";public string updateNotice="";public List<ExpectedFile> pendingFiles=new List<ExpectedFile>();public List<ExpectedFile> files=new List<ExpectedFile>();}
public class ExpectedFile{public string name="";public long size;public string sha256="";}
/// <summary>
/// Name and Id read through mod, so they throw while mod is null.
/// </summary>
public class ModResult{public Mod mod;public uint State;public ulong Downloaded,Total;public string Name{get{return mod.name;}}public string Id{get{return mod.id;}}public string Detail{get;set;}public string Status{get;set;}public string Folder{get;set;}public bool Ready{get;set;}public bool WaitingForServer{get;set;}}
public class Settings{public string nickname="Сталкер";public string gamePath="";public string favorite="";public bool musicEnabled=true;public double musicVolume=.25;}
public class ServerStatus{public bool online;public string name="",map="";public int players,maxPlayers,ping;public string detail="Нет ответа";}
}
