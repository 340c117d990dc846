/*
 * Work item that pairs a job kind with an int data type and untyped parameters.
 */
namespace ValleTix.Controller {
    public struct QuoteAPIJob {
        public QuoteAPIJobType JobType;
        public int DataType;
        public object DataParameters;
    }
}
