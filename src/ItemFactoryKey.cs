// a factory key typed by the item class it creates
public class ItemFactoryKey<TItem> {
}
