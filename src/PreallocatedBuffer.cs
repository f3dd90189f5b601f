/// <summary>
/// A fixed-length array plus a fill count: callers write buffer slots directly, Push bumps
/// writtenLength and Reset zeroes it.
/// </summary>
public class PreallocatedBuffer<T> {

    public T[] buffer;
    public int writtenLength;


	public PreallocatedBuffer(int length) {
        this.buffer = new T[length];

        for(int i = 0; i < length; i++) {
            this.buffer[i] = default(T);
        }
	}

    public void Push() {
        this.writtenLength += 1;
    }

    public void Reset() {
        this.writtenLength = 0;
    }
    
}
