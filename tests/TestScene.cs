// Test support: a fresh Unity stand-in scene, models written in the CAD stand-in's format,
// and the editor's and player's steps (create a File Proxy, import, play with a scene manager).
using System;
using System.IO;
using Dalvorio;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

public static class TestScene
{
	public static string SamplePath
	{
		get { return Path.Combine( AppContext.BaseDirectory, "sample.dgn" ); }
	}

	// A fresh scene in edit mode, with the native admin initialised.
	public static void Reset()
	{
		// Host.Reset comes first so that the admin is initialised against the new scene rather
		// than the one being thrown away.
		Host.Reset();
		DalvorioNativeAdmin.Initialize();
	}

	// Writes a model in the CAD stand-in's text format to a new temporary file.
	public static string WriteModel( string text )
	{
		// A new GUID, formatted as 32 hex digits with no hyphens, gives every model its own file,
		// so tests never read each other's models.
		var path = Path.Combine( Path.GetTempPath(), "dalvorio-" + Guid.NewGuid().ToString( "N" ) + ".dgn" );
		File.WriteAllText( path, text );
		return path;
	}

	// Creates a File Proxy for the model (the sample by default), lets the caller set its options,
	// then presses its "Import Elements" button.
	public static DalvorioFileProxy Import( string path = null, Action<DalvorioFileProxy> configure = null )
	{
		// A null path falls back to the sample model.
		var fileProxy = DalvorioFileProxy.Create( path ?? SamplePath, null );
		Assert.NotNull( fileProxy );
		if ( configure != null )
		{
			// Options are set before ImportElements, so they apply to this import.
			configure( fileProxy );
		}
		fileProxy.ImportElements();
		return fileProxy;
	}

	// Enters play mode with a scene manager tracking the proxies, and runs a frame.
	public static DalvorioSceneManager Play( params DalvorioFileProxy[] fileProxies )
	{
		return Play( null, fileProxies );
	}

	// The same, letting the caller set the scene manager's fields (saved views, saved criteria) before play.
	public static DalvorioSceneManager Play( Action<DalvorioSceneManager> configure, params DalvorioFileProxy[] fileProxies )
	{
		var sceneManagerObject = new GameObject( "Dalvorio Scene Manager" );
		sceneManagerObject.tag = "[M] DalvorioSceneManager";
		var sceneManager = sceneManagerObject.AddComponent<DalvorioSceneManager>();
		// The proxies are in place before play mode starts, and one frame runs so that the
		// manager's start-up has happened by the time this returns.
		sceneManager.m_fileProxies.AddRange( fileProxies );
		if ( configure != null )
		{
			configure( sceneManager );
		}
		Host.EnterPlayMode();
		Host.RunFrame();
		return sceneManager;
	}
}
