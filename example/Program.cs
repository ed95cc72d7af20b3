// The start: does the Unity editor's and player's part for the Dalvorio scripts, and no more.
//   dotnet run --project example -- <model file> ["<button label>" ...]
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Dalvorio;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Main returns 2 when no model file is given, 1 when the file proxy could not be created, and
	/// 0 otherwise; play mode is entered and the scene is printed even when the proxy is null.
	/// </summary>
	public static int Main( string[] args )
	{
		if ( args.Length == 0 )
		{
			Console.Error.WriteLine( "usage: dotnet run --project example -- <model file> [\"<button label>\" ...]" );
			return 2;
		}

		// The editor's "create File Proxy" step
		DalvorioNativeAdmin.Initialize();
		// The progress callback answers false to every report; a null proxy skips the button
		// presses and the tracking below.
		var fileProxy = DalvorioFileProxy.Create( args[0], ( message, fraction ) => false );

		// The proxy's inspector buttons, by their labels
		for ( var i = 1; fileProxy != null && i < args.Length; i++ )
		{
			// Each argument after the model file is pressed in the order given, so later buttons
			// see the effects of earlier ones.
			PressButton( fileProxy, args[i] );
		}

		// Play mode with a scene manager that tracks the proxy
		var sceneManagerObject = new GameObject( "Dalvorio Scene Manager" );
		sceneManagerObject.tag = "[M] DalvorioSceneManager";
		var sceneManager = sceneManagerObject.AddComponent<DalvorioSceneManager>();
		if ( fileProxy != null )
		{
			// The proxy joins the tracked list before Host.EnterPlayMode, so it is already there
			// when play mode begins.
			sceneManager.m_fileProxies.Add( fileProxy );
		}
		Host.EnterPlayMode();
		Host.RunFrame();

		Console.WriteLine( "Scene:" );
		// FindObjectsOfType with true includes inactive objects; keeping only transforms without a
		// parent gives each root once, and PrintHierarchy walks their children.
		foreach ( var root in UnityEngine.Object.FindObjectsOfType<Transform>( true ).Where( t => t.parent == null ) )
		{
			PrintHierarchy( root, 1 );
		}
		Console.WriteLine( "Levels:" );
		foreach ( var level in sceneManager.Levels )
		{
			Console.WriteLine( "  " + level + ": " + sceneManager.GetLevelState( level ) );
		}
		return fileProxy == null ? 1 : 0;
	}

	/// <summary>
	/// Scans the public fields for an MCEButtonAttribute whose m_labels holds the label and invokes
	/// the public method at the same index in m_methodNames with no arguments; for example, labels
	/// {"A","B"} with method names {"X","Y"} turns label "B" into a call of Y. Only the first
	/// matching field is pressed.
	/// </summary>
	private static void PressButton( DalvorioFileProxy fileProxy, string label )
	{
		foreach ( var field in typeof( DalvorioFileProxy ).GetFields() )
		{
			var button = field.GetCustomAttribute<MCEButtonAttribute>();
			var index = button == null ? -1 : Array.IndexOf( button.m_labels, label );
			if ( index >= 0 )
			{
				Console.WriteLine( "Pressing \"" + label + "\"" );
				typeof( DalvorioFileProxy ).GetMethod( button.m_methodNames[index] ).Invoke( fileProxy, null );
				return;
			}
		}
		Console.Error.WriteLine( "No File Proxy button is labelled \"" + label + "\"" );
	}

	private static void PrintHierarchy( Transform transform, int depth )
	{
		// Indents two spaces per level, so roots (depth 1) get two spaces and their children four.
		var line = new StringBuilder( new string( ' ', depth * 2 ) ).Append( transform.name );
		line.Append( " @ " ).Append( transform.position );
		line.Append( " [" ).Append( string.Join( ", ", transform.GetComponents<Component>().Select( c => c.GetType().Name ) ) ).Append( "]" );
		var renderer = transform.GetComponent<Renderer>();
		if ( renderer != null && renderer.sharedMaterial != null )
		{
			line.Append( " material: " ).Append( renderer.sharedMaterial.name );
		}
		var camera = transform.GetComponent<Camera>();
		if ( camera != null )
		{
			// Orthographic cameras print their size, the others their field of view.
			line.Append( camera.orthographic ? " orthographic " + camera.orthographicSize : " field of view " + camera.fieldOfView );
		}
		Console.WriteLine( line );
		for ( var i = 0; i < transform.childCount; i++ )
		{
			PrintHierarchy( transform.GetChild( i ), depth + 1 );
		}
	}
}
