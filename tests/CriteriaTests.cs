/*
 * Checks the criteria system against the five elements of the shared sample, whose ids 101 to 105
 * the assertions name. Most tests build a DalvorioCriteriaList through Matching and compare the
 * sorted ids that MatchElement accepts. Others drive DalvorioUtility.SetElementsActive, colour
 * groups made by the combining import mode, and the DalvorioSavedCriteria store. From the
 * assertions, 101 and 102 sit on level Walls, 103 on Doors, 104 on Roof and 105 on Furniture,
 * which is how each expected id set can be traced.
 */
using System;
using System.Linq;
using Dalvorio;
using UnityEngine;
using Xunit;
using CT = Dalvorio.DalvorioCriteria.CriteriaType;
using Cmp = Dalvorio.DalvorioCriteria.ComparisonType;

public class CriteriaTests
{
	/// <summary>
	/// xUnit creates a new instance for each test, so the scene is reset before every test and the
	/// cached element array below never carries over from one test to the next.
	/// </summary>
	public CriteriaTests()
	{
		TestScene.Reset();
	}

	/// <summary>
	/// Filled on the first Matching call of a test and reused by later calls in the same test, so
	/// each test imports the sample only once.
	/// </summary>
	private DalvorioElementProxy[] m_elements;

	// The ids of the sample's imported elements that the criteria (one list) match.
	private long[] Matching( params DalvorioCriteria[] criteria )
	{
		m_elements = m_elements ?? TestScene.Import().GetComponentsInChildren<DalvorioElementProxy>( true );
		var list = new DalvorioCriteriaList();
		// Criteria are added in the order given; OR entries split the list into clauses, as the OR
		// test below shows.
		foreach ( var c in criteria )
		{
			list.Add( c );
		}
		// Ids are sorted ascending so each assertion can compare against a literal array whatever
		// the hierarchy order.
		return m_elements.Where( e => list.MatchElement( e ) ).Select( e => e.m_elementId ).OrderBy( id => id ).ToArray();
	}

	/// <summary>
	/// Shorthand for the three-argument constructor used for string-valued criteria; colour,
	/// provenance and property criteria call their own overloads directly.
	/// </summary>
	private static DalvorioCriteria C( CT type, Cmp comparison, string value )
	{
		return new DalvorioCriteria( type, comparison, value );
	}

	[Fact]
	public void SetElementsActiveHidesAndShowsTheMatchingElements()
	{
		var fileProxy = TestScene.Import();
		// Walls OR ItemClass "T*": Walls gives 101 and 102, and the wildcard reaches 105, whose
		// class is Table, so three elements are hidden and 103 and 104 stay active.
		var criteria = new DalvorioCriteriaList
		{
			new DalvorioCriteria( DalvorioCriteria.CriteriaType.Level, DalvorioCriteria.ComparisonType.IsEqualTo, "Walls" ),
			new DalvorioCriteria( DalvorioCriteria.CriteriaType.OR ),
			new DalvorioCriteria( DalvorioCriteria.CriteriaType.ItemClass, DalvorioCriteria.ComparisonType.IsEqualTo, "T*" )
		};

		DalvorioUtility.SetElementsActive( fileProxy, criteria, false );

		var elements = fileProxy.GetComponentsInChildren<DalvorioElementProxy>( true );
		Assert.Equal( new long[] { 101, 102, 105 }, elements.Where( e => !e.gameObject.activeSelf ).Select( e => e.m_elementId ).OrderBy( id => id ) );
		Assert.Equal( 2, elements.Count( e => e.gameObject.activeSelf ) );

		// Reactivating with the same criteria must leave all five elements active again.
		DalvorioUtility.SetElementsActive( fileProxy, criteria, true );
		Assert.All( elements, e => Assert.True( e.gameObject.activeSelf ) );
	}

	[Fact]
	public void EachCriteriaTypeComparesItsOwnField()
	{
		// "walls" in lower case still matches level Walls, so string equality ignores case.
		Assert.Equal( new long[] { 101, 102 }, Matching( C( CT.Level, Cmp.IsEqualTo, "walls" ) ) );
		Assert.Equal( new long[] { 103, 104, 105 }, Matching( C( CT.Level, Cmp.IsNotEqualTo, "Walls" ) ) );
		// Only the door, 103, carries this translucent colour, so the not-equal form returns the
		// other four.
		Assert.Equal( new long[] { 103 }, Matching( new DalvorioCriteria( CT.Color, Cmp.IsEqualTo, new Color32( 80, 160, 255, 128 ) ) ) );
		Assert.Equal( new long[] { 101, 102, 104, 105 }, Matching( new DalvorioCriteria( CT.Color, Cmp.IsNotEqualTo, new Color32( 80, 160, 255, 128 ) ) ) );
		Assert.Equal( new long[] { 103 }, Matching( C( CT.CellName, Cmp.IsEqualTo, "GlassDoor" ) ) );
		Assert.Equal( new long[] { 105 }, Matching( new DalvorioCriteria( CT.Provenance, Cmp.IsEqualTo, new DalvorioProvenanceInfo( 2, 7001 ) ) ) );
		Assert.Equal( new long[] { 101, 102, 103, 104 }, Matching( new DalvorioCriteria( CT.Provenance, Cmp.IsNotEqualTo, new DalvorioProvenanceInfo( 2, 7001 ) ) ) );
		Assert.Equal( new long[] { 103 }, Matching( C( CT.ItemClass, Cmp.IsEqualTo, "Door" ) ) );
		// Property criteria take the property name and then its value; the OR test matches the
		// same element with "Brick", so the value's case does not matter.
		Assert.Equal( new long[] { 102 }, Matching( new DalvorioCriteria( CT.ItemProperty, Cmp.IsEqualTo, "Finish", "brick" ) ) );
		// a missing property matches IsNotEqualTo only
		Assert.Equal( new long[] { 101, 102, 104, 105 }, Matching( new DalvorioCriteria( CT.ItemProperty, Cmp.IsNotEqualTo, "Mark", "D-01" ) ) );
		Assert.Equal( new long[] { 103 }, Matching( new DalvorioCriteria( CT.ItemProperty, Cmp.IsEqualTo, "Mark", "D-01" ) ) );
		Assert.Equal( new long[] { 104 }, Matching( C( CT.ItemDescription, Cmp.IsEqualTo, "Roof Slab" ) ) );
		// Anything takes no value and matches all five elements.
		Assert.Equal( new long[] { 101, 102, 103, 104, 105 }, Matching( new DalvorioCriteria( CT.Anything ) ) );
	}

	/// <summary>
	/// From the expected sets, the level names order as Doors, Furniture, Roof, Walls; "roof" with
	/// IsGreaterThanOrEqualTo still includes Roof's 104, so ordering ignores case too.
	/// </summary>
	[Theory]
	[InlineData( Cmp.IsLessThan, "Furniture", new long[] { 103 } )]
	[InlineData( Cmp.IsLessThanOrEqualTo, "Furniture", new long[] { 103, 105 } )]
	[InlineData( Cmp.IsGreaterThan, "Roof", new long[] { 101, 102 } )]
	[InlineData( Cmp.IsGreaterThanOrEqualTo, "roof", new long[] { 101, 102, 104 } )]
	public void OrderingComparisonsCompareStringsWithoutWildcards( Cmp comparison, string level, long[] expected )
	{
		Assert.Equal( expected, Matching( C( CT.Level, comparison, level ) ) );
	}

	[Fact]
	public void OrderingComparisonsOfAWildcardOrAColourThrow()
	{
		// A value with a wildcard, or a colour, has no ordering and makes matching throw
		// ArgumentException; the lambda keeps the building and matching inside Assert.Throws.
		Assert.Throws<ArgumentException>( () => Matching( C( CT.Level, Cmp.IsLessThan, "W*" ) ) );
		Assert.Throws<ArgumentException>( () => Matching( new DalvorioCriteria( CT.Color, Cmp.IsGreaterThan, new Color32( 80, 160, 255, 128 ) ) ) );
	}

	[Fact]
	public void WildcardsMatchAnyRunOfCharactersIgnoringCase()
	{
		// "*" stands for a run of characters: "*WALL" matches the two wall descriptions, such as
		// "North wall", ignoring case.
		Assert.Equal( new long[] { 101, 102 }, Matching( C( CT.ItemDescription, Cmp.IsEqualTo, "*WALL" ) ) );
		Assert.Equal( new long[] { 103, 104, 105 }, Matching( C( CT.Level, Cmp.IsNotEqualTo, "W*s" ) ) );
		Assert.Equal( new long[] { 101 }, Matching( new DalvorioCriteria( CT.ItemProperty, Cmp.IsEqualTo, "Finish", "pl*" ) ) );
		// A star on both sides finds the letter anywhere in the cell name, so GlassDoor (103) and
		// 105 both match.
		Assert.Equal( new long[] { 103, 105 }, Matching( C( CT.CellName, Cmp.IsEqualTo, "*a*" ) ) );
	}

	[Fact]
	public void OrClausesMatchWhenAnyClauseMatchesAndEmptyClausesMatchNothing()
	{
		// The same OR entry can appear several times; each occurrence only marks a clause
		// boundary.
		var or = new DalvorioCriteria( CT.OR );
		// Without OR, consecutive criteria must all hold: Walls gives 101 and 102, and a Finish of
		// Brick keeps only 102.
		Assert.Equal( new long[] { 102 }, Matching( C( CT.Level, Cmp.IsEqualTo, "Walls" ), new DalvorioCriteria( CT.ItemProperty, Cmp.IsEqualTo, "Finish", "Brick" ) ) );
		// Two ORs in a row leave an empty clause between them; it adds nothing, and the two real
		// clauses still give 101, 102 and 103.
		Assert.Equal( new long[] { 101, 102, 103 }, Matching( C( CT.Level, Cmp.IsEqualTo, "Walls" ), or, or, C( CT.ItemClass, Cmp.IsEqualTo, "Door" ) ) );
		// Leading and trailing ORs also make empty clauses, which do not stop the Slab clause from
		// matching 104.
		Assert.Equal( new long[] { 104 }, Matching( or, C( CT.ItemClass, Cmp.IsEqualTo, "Slab" ), or ) );
		// A list made only of empty clauses, or with no entries at all, matches nothing, unlike
		// the Anything criterion.
		Assert.Empty( Matching( or ) );
		Assert.Empty( Matching() );
	}

	[Fact]
	public void AColourGroupSupportsOnlyColourCriteria()
	{
		// With combining by level and colour the scene holds DalvorioElementColorGroup objects,
		// which carry a level name and can be passed to MatchElement like elements.
		var fileProxy = TestScene.Import( null, p => p.Options.m_elementImportMode = ElementImportMode.CombineByLevelAndColor );
		var groups = fileProxy.GetComponentsInChildren<DalvorioElementColorGroup>( true );
		var door = new DalvorioCriteriaList { new DalvorioCriteria( CT.Color, Cmp.IsEqualTo, new Color32( 80, 160, 255, 128 ) ) };
		var notWalls = new DalvorioCriteriaList { C( CT.Level, Cmp.IsNotEqualTo, "Walls" ) };

		Assert.Equal( new[] { "Doors" }, groups.Where( g => door.MatchElement( g ) ).Select( g => g.m_level ) );
		// A Level criterion matches no group, even groups whose level is not Walls, so only colour
		// criteria and MatchAnything apply to a group.
		Assert.DoesNotContain( groups, g => notWalls.MatchElement( g ) );
		Assert.All( groups, g => Assert.True( DalvorioCriteriaList.MatchAnything.MatchElement( g ) ) );
	}

	[Fact]
	public void SavedCriteriaSaveGetRenameDeleteAndExist()
	{
		var saved = ScriptableObject.CreateInstance<DalvorioSavedCriteria>();
		var walls = new DalvorioCriteriaList { C( CT.Level, Cmp.IsEqualTo, "Walls" ) };
		// The third argument allows overwriting; both paths are new here, so both saves succeed.
		Assert.Equal( DalvorioSavedCriteria.ActionResult.Success, saved.Save( walls, "b/Walls", false ) );
		Assert.Equal( DalvorioSavedCriteria.ActionResult.Success, saved.Save( new DalvorioCriteriaList(), "a/Empty", false ) );
		// SavedLists comes back ordered by path although "b/Walls" was saved first.
		Assert.Equal( new[] { "a/Empty", "b/Walls" }, saved.SavedLists.Select( l => l.m_savedPath ) );

		// saved as a copy; Get gives the saved list itself or a copy of it
		walls.Add( new DalvorioCriteria( CT.OR ) );
		// Adding to walls after saving must not change the stored list, which still holds its
		// single criterion.
		var stored = saved.Get( "b/Walls", false );
		Assert.Single( stored );
		// Get with false returns the stored instance itself, so changing it would change what is
		// saved.
		Assert.Same( stored, saved.Get( "b/Walls", false ) );
		// Get with true gives a separate list that keeps the saved path and the criteria's values.
		var copy = saved.Get( "b/Walls", true );
		Assert.NotSame( stored, copy );
		Assert.Equal( "b/Walls", copy.m_savedPath );
		Assert.Equal( "Walls", copy[0].m_stringValue );
		Assert.Null( saved.Get( "c", false ) );

		// Saving onto an existing path gives AlreadyExists unless overwrite is true; the overwrite
		// then stores the current two-entry walls list.
		Assert.Equal( DalvorioSavedCriteria.ActionResult.AlreadyExists, saved.Save( walls, "b/Walls", false ) );
		Assert.Equal( DalvorioSavedCriteria.ActionResult.Success, saved.Save( walls, "b/Walls", true ) );
		Assert.Equal( 2, saved.Get( "b/Walls", false ).Count );

		Assert.Equal( DalvorioSavedCriteria.ActionResult.NotFound, saved.Rename( "c", "d" ) );
		// Rename reports NotFound for an absent source and refuses a target that already exists; a
		// successful rename removes the old path.
		Assert.Equal( DalvorioSavedCriteria.ActionResult.AlreadyExists, saved.Rename( "a/Empty", "b/Walls" ) );
		Assert.Equal( DalvorioSavedCriteria.ActionResult.Success, saved.Rename( "a/Empty", "c/Empty" ) );
		Assert.False( saved.PathExists( "a/Empty" ) );
		Assert.True( saved.PathExists( "c/Empty" ) );
		Assert.True( saved.PathExists( "b/Walls" ) );

		// The old name of a renamed list is gone, so deleting it gives NotFound.
		Assert.Equal( DalvorioSavedCriteria.ActionResult.NotFound, saved.Delete( "a/Empty" ) );
		Assert.Equal( DalvorioSavedCriteria.ActionResult.Success, saved.Delete( "b/Walls" ) );
		Assert.False( saved.PathExists( "b/Walls" ) );
		Assert.Equal( new[] { "c/Empty" }, saved.SavedLists.Select( l => l.m_savedPath ) );
	}
}
