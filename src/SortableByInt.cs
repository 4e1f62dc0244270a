/// <summary>
/// An entry of OrderListLoop, kept sorted by GetOrder.
/// </summary>
public interface SortableByInt
{
	int GetOrder();
}
