using System;

using Draverix.Common;

using Draverix.DataAccess.Transactions;

using Draverix.BusinessRules.Entities;

namespace Draverix.BusinessRules
{
	// Summary:
    // Clasa de baza pentru algoritmuri, in cadrul prokectului draverix.BusinessRules.
	public abstract class BaseAlgorithm
	{
		// Summary:
        // Evenimentul generat de algoritmi.
        // Utilizare:
        // Atunci cand se doreste transmiterea de informatii de la algoritmi.
        public event EventHandler AlgoEvent;

        // Summary:
        // Metoda abstracta care trebuie implementata de orice algoritm.
        // Utilizare:
        // Aceasta metoda trebuie sa contina toata logica algoritmului.
        protected abstract void OnStart();

        // Summary:
		// Metoda principala a algoritmilor, se ocupa de rularea algoritmului.
		// Utilizare:
		// Este responsabila cu rularea algoritmilor in cadrul unei tranzactii, plus generarea de evenimente corespunzatoare.
		public void Run()
		{
			// Run opens a single transaction for the whole algorithm; everything OnStart does is
			// committed together or rolled back together.
			Draverix.DataAccess.Transactions.MyDbContext dbContext =
				Draverix.DataAccess.Transactions.MyDbContext.GetDbContext();
            using (dbContext)
            {
                try
                {
                    this.OnStart();

                    dbContext.Commit();
                }
                catch (System.Exception)
                {
                    // Rollback happens before OnError, so OnError sees the database as it was
                    // before the run; the original exception is then rethrown.
                    dbContext.Rollback();

                    this.OnError();

                    throw;
                }
            }
		}

        protected virtual void OnError()
        {
        }

		// Summary:
		// Metoda principala pentru generarea evenimentului AlgoEvent.
		// Utilizare:
		// Se va apela atunci cand se doreste transmiterea catre client a evenimentului AlgoEvent.
        protected virtual void OnAlgoEvent(EventArgs e)
        {
            // With no subscribers, raising the event does nothing.
            if (this.AlgoEvent != null)
                this.AlgoEvent(this, e);
        }
        		
	}
}
