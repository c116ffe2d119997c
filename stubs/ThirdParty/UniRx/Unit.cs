// Replacement for UniRx (frame-bound operators on the engine stand-in; the rest is System.Reactive).
namespace UniRx
{
    /// <summary>The value of a stream that only tells that something happened (one per Update).</summary>
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }
}
