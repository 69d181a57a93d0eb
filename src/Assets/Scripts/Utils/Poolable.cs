/// <summary>
/// A factory delegate returns Poolable objects, which expose Init and Stash.
/// </summary>
public delegate Poolable CreateFunc();

public interface Poolable
{
	void Init();

	void Stash();
}
