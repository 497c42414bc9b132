namespace LanvoRo.Support;

/// <summary>
/// Wraps a picked entity for the list of objects to convert; the grid shows its id and DXF name.
/// </summary>
public class EntityExtension : ViewModelBase
{
    public Entity EntityObj { get; set; }
    public ObjectId EntityId { get; set; }

    public EntityExtension(Entity entity)
    {
        EntityObj = entity;
        EntityId = entity.Id;
    }
}
