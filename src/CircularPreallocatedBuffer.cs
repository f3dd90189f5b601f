/// <summary>
/// A fixed T array with a write index; Push moves nextFree forward and wraps it, so with length 4,
/// index 3 goes to 0.
/// </summary>
public class CircularPreallocatedBuffer<T> {
    public T[] buffer;
    public int startIndex;
    public int nextFree;
    public int size;

    public CircularPreallocatedBuffer(int length) {
        buffer = new T[length];
        size = length;
        nextFree = 0;
        for (int i = 0; i < size; i++)
        {
            buffer[i] = default(T);
        }
    }

    public void Push() {
        nextFree = (nextFree + 1) % buffer.Length;
    }
}
