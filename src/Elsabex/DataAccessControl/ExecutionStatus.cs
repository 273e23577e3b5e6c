/*
 * Result code for running a data command: success is 0 and failure is 1.
 */
using Elsabex.DataAccessControl;

namespace Elsabex.DataAccessControl
{
	public enum ExecutionStatus { ExecuteSuccess = 0, ExecuteFailed = 1 };

}
