/*
 * Empty route class deriving from BaseRoute; its constructor registers nothing.
 */
namespace ralnoTia.Routes.V1.Payments { 
    public class BasePayment : BaseRoute {
        public BasePayment()  { }
    }
}
