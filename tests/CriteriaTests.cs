using System.Linq;
using Dalvorio;
using UnityEngine;
using Xunit;

public class CriteriaTests
{
	public CriteriaTests()
	{
		TestScene.Reset();
	}

	[Fact]
	public void SetElementsActiveHidesAndShowsTheMatchingElements()
	{
		var fileProxy = TestScene.Import();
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

		DalvorioUtility.SetElementsActive( fileProxy, criteria, true );
		Assert.All( elements, e => Assert.True( e.gameObject.activeSelf ) );
	}
}
