/// <summary>
/// Generic entry pairing a product of type T with an integer cost and a flag.
/// </summary>
public struct ProductData<T>
{
	public int cost;
	public T product;
	public bool duplcatable;
}
