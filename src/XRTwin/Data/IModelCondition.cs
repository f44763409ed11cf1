namespace XRTwin.Data
{
    /// <summary>
    /// Where a model condition looks: the entity itself, its parents or its descendants.
    /// </summary>
    public enum Scope
    {
        SELF,
        PARENTS,
        CHILDREN
    }

    /// <summary>
    /// A condition on an entity that a features rule requires.
    /// </summary>
    public interface IModelCondition
    {
        Scope Scope { get; }
        bool Evaluate(Entity p_entity);
    }
}
