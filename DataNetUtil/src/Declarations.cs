using System.Collections;

namespace DataNetUtil
{
	//
	// Callbacks
	//

	public delegate int CallbackUtilStoreCount(ArrayList list);
}
