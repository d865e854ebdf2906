// Stand-in for the ERP's COM object 'sysproreportingservices.sysproreportingservices' (the ERP host's reporting
// services). A plain object that lets the control's code run: the control creates it and hands it on.
namespace sysproreportingservices
{
    public class sysproreportingservices
    {
    }
}
