/*
 * Holds two values of one type, set once at construction as target and source.
 */
namespace Ralleria.VOCALOID.VSM {
    public class Pair<T> {
        public T Target { get; private set; }
        public T Source { get; private set; }

        public Pair(T target, T source) {
            this.Target = target;
            this.Source = source;
        }
    }
}
