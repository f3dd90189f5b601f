// a factory key typed by the class it creates and the data it is created from
public class EoSFactoryKey<TCreated, TData> {
}
