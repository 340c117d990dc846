namespace Puzzle.Predefine.Interfaces.Services.Order
{
    /// <summary>Orders and reports of the trading core.</summary>
    public interface IOrderService
    {
    }

    /// <summary>Hands out the program's one order service.</summary>
    public interface IOrderServiceFactory
    {
        IOrderService FetchOrderService();
    }

    /// <summary>A report record (order, fill, spread).</summary>
    public interface IReportTemplate
    {
    }

    /// <summary>A record that is a node in a tree of records of its type.</summary>
    public interface IHierarchyData<T>
    {
    }
}
