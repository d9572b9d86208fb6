using System;
using LorvaVel.EntityModel;
using Tests.StandIn;
using Xunit;
namespace Tests.EntityModelJobs
{
    [Collection("StandIn")]
    public class Dbg
    {
        private readonly StandInHost host;
        public Dbg(StandInHost host) { this.host = host; }
        [Fact]
        public void Insert()
        {
            dynamic model = GeneratedModel.BehindTheCheck(host);
            Context context = model;
            dynamic row = GeneratedModel.New("StandIn.Customer");
            row.CustomerNumber = 799; row.CustomerName = "X Y"; row.Balance = 3m;
            context.Attach(row);
            Console.WriteLine("before: " + row.CustomerName + " " + ((DataObject)row).GetValue(((DataObject)row).BaseViewTemplate.AllFields[1]));
            context.SubmitChanges();
            Console.WriteLine(System.IO.File.ReadAllText(host.Data("db/CUSTOMERS.txt")));
        }
    }
}
