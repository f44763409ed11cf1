namespace GARTATRO.CadEx.Data
{
    /// <summary>
    /// Counts of a model's representations, bodies and triangles.
    /// </summary>
    public class Statistics
    {
        public int BRep;
        public int Polygonal;
        public int Shapes;
        public int Triangles;
    }
}
