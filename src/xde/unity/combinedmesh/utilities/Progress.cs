namespace xde.unity.combinedmesh.utilities
{
    /// <summary>
    /// What a combined mesh coroutine yields: its fraction done (Item1, from 0 to 1), what it is
    /// doing (Item2) and, once complete, its result. A coroutine reuses one instance and yields it
    /// after each update; a nested coroutine's fraction is passed on as this one's.
    /// </summary>
    public class Progress<T>
    {
        public float Item1 { get; private set; }
        public string Item2 { get; private set; } = "";
        public T Result { get; private set; }

        public Progress<T> Update(float p_value, string p_message)
        {
            Item1 = p_value;
            Item2 = p_message;
            return this;
        }

        public Progress<T> Update<U>(Progress<U> p_inner, string p_message) => Update(p_inner.Item1, p_message);

        public Progress<T> Complete(T p_result)
        {
            Result = p_result;
            Item1 = 1f;
            return this;
        }

        public static explicit operator float(Progress<T> p_progress) => p_progress.Item1;
    }
}
