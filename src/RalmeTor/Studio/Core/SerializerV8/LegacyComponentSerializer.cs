namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// The reader of a record of an older scene format, where records are named by an integer id,
    /// with the component type it fills in.
    /// </summary>
    public class LegacyComponentSerializer
    {
        public readonly IComponentSerializer serializer;
        public readonly System.Type type;

        public LegacyComponentSerializer(IComponentSerializer serializer, System.Type type)
        {
            this.serializer = serializer;
            this.type = type;
        }
    }
}
