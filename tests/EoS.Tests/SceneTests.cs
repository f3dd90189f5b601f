using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("Unity scene")]
public class SceneTests
{
	[Fact]
	public void LaserPreviewerMakesTheLaserInTheClipboardAndRefusesOtherJson()
	{
		FrameLoop.Reset();
		var screen = new StringWriter();
		TextWriter stdout = Console.Out;
		// The GUI writes lines prefixed "gui>" to the console; they are captured here and stdout
		// is restored in finally.
		Console.SetOut(screen);
		try
		{
			Program.BuildScene("LaserPreviewer");
			// Each Click is only handled on the next Step.
			FrameLoop.Step(1f / 60);
			ClipboardHelper.clipBoard = "{\"tangible\":\"Laser\",\"laserDefintions\":[{\"laserNoiseType\":\"None\",\"laserWidthRange\":{\"x\":0.1,\"y\":0.2}}]}";
			FrameLoop.Click("Copy from clipboard");
			FrameLoop.Step(1f / 60);
			Assert.Contains("gui> Copied at ", screen.ToString());
			// A tangible other than Laser must be refused.
			ClipboardHelper.clipBoard = "{\"tangible\":\"Rock\"}";
			FrameLoop.Click("Copy from clipboard");
			FrameLoop.Step(1f / 60);
			Assert.Contains("gui> Do not copy/paste incompatible json", screen.ToString());
		}
		finally { Console.SetOut(stdout); FrameLoop.Reset(); }
	}

	[Fact]
	public void TangibleEditorSearchesTheServiceByTypeAndOpensATangible()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		// Points the editor at a port that was free a moment ago, which the service then serves.
		Environment.SetEnvironmentVariable("TANGIBLE_SERVICE", "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port);
		probe.Stop();
		TangibleService.Serve();
		FrameLoop.Reset();
		var screen = new StringWriter();
		TextWriter stdout = Console.Out;
		// Synchronized because the service can write from a thread other than the test's.
		Console.SetOut(TextWriter.Synchronized(screen));
		try
		{
			GUIView view = Program.BuildScene("TangibleEditor").GetComponent<GUIView>();
			var clock = Stopwatch.StartNew();
			// Keep clicking until the window opens; the button appears only once the service has
			// answered, for up to 30 s.
			while (view.GetWindow("Tangibles") == null && clock.Elapsed.TotalSeconds < 30)
			{
				FrameLoop.Click(""); // the menu's image button, once the editor has heard from the service
				FrameLoop.Step(1f / 60);
				FrameLoop.Click("Tangibles - Manager");
				FrameLoop.Step(1f / 60);
				Thread.Sleep(10);
			}
			GUI.FocusControl("TypeDropdown");
			FrameLoop.Click("laser");
			FrameLoop.Step(1f / 60);
			FrameLoop.Click("Search!");
			FrameLoop.Step(1f / 60);
			// Search results arrive asynchronously; the same clock caps the whole wait at 40 s.
			while (!screen.ToString().Contains("gui> Tool beam") && clock.Elapsed.TotalSeconds < 40) { FrameLoop.Step(1f / 60); Thread.Sleep(10); }
			FrameLoop.Click("Tool beam");
			FrameLoop.Step(1f / 60);
			Assert.Contains("gui> laserDefintions", screen.ToString());
		}
		finally { Console.SetOut(stdout); FrameLoop.Reset(); }
	}
}
