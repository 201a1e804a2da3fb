/// <summary>
/// Queued action that makes a person buy a product from a shop when triggered; all three references
/// are cleared afterwards so a pooled instance holds none of them.
/// </summary>
public class ActionBuyProduct : IQueuedAction
{
    public Person person;
    public ProductShop shop;
    public Product product;

    public void trigger()
    {
        if (person != null)
        {
            person.buyProduct(shop, product);
        }

        person = null;
        shop = null;
        product = null;
    }

    public void set(Person person, ProductShop shop, Product product)
    {
        this.person = person;
        this.shop = shop;
        this.product = product;
    }
}
