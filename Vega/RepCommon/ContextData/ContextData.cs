namespace RepCommon.ContextData
{
}
