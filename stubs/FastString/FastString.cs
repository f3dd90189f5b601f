// Stand-in for the FastString helper (a reusable string builder): four files alias it (`using f = FastString;`) and call nothing on it.
public class FastString
{
}
