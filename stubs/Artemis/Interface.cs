// Stand-in for the Artemis entity-component-system library (not the library): the component and template interfaces.
namespace Artemis.Interface
{
    /// <summary>A component: data or behaviour held by an Entity, one per runtime type.</summary>
    public interface IComponent
    {
    }

    /// <summary>Builds an entity's components; registered by name with [ArtemisEntityTemplate].</summary>
    public interface IEntityTemplate
    {
        Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args);
    }
}
