// Buy System: An abstract class that defines the methods that should exist in all buying systems

public abstract class BuySystem {
	
	/// <summary>
	/// Each buying system starts the purchase of the pack with this ID.
	/// </summary>
	public abstract void InitializeBuy (int packID);

	
}
