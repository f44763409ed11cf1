/*
 * Pairs a settable value with a ReadOnly flag, both starting at defaults.
 */
namespace GARTATRO.RuntimeEditor{

    public class Parameter<T>{
        public T Value { get; set; }
        public bool ReadOnly { get; set; }

        public Parameter() { }
    }
}
