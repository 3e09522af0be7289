namespace RepMetier.API
{
}
