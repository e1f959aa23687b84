namespace RiMAP;

/// <summary>
/// One entry of the field mappings JSON (UtilitiesLibrary.GetFieldMappings): the target field name
/// and the source field it is filled from. Serialized with the member names as they are.
/// </summary>
public class FieldMapping
{
    public string name { get; set; }
    public string sourceName { get; set; }
}
