/*
 * An empire order on the DepartmentOfTheInterior path that carries no data of its own, so only the
 * base order's serialization applies.
 */
using Cyrotor;

public class OrderExecuteCommandsWaitingForHomeSystem : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderExecuteCommandsWaitingForHomeSystem");

    public OrderExecuteCommandsWaitingForHomeSystem(int empireIndex)
        : base(empireIndex)
    {
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }
}
