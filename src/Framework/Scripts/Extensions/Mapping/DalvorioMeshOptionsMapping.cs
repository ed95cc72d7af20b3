/// <summary>
/// Mapping over DalvorioMeshOptionsMappingEntry items that adds no behavior of its own.
/// </summary>
[System.Serializable]
public class DalvorioMeshOptionsMapping : DalvorioMapping<DalvorioMeshOptionsMappingEntry> {
}
