namespace IsCommonData.Model
{
    /// <summary>
    /// File type of a teaching material.
    /// </summary>
    public class TeachingMaterial
    {
    }
}
