namespace QuameLor.Core
{
    /// <summary>
    /// A point or offset on a page.
    /// </summary>
    public class Vector2
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
